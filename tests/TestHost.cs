using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text.Json;
using Ixvidor.Core;
using Ixvidor.Updater.Manifest.Internal;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace Ixvidor.Updater.Manifest.Tests;

/// <summary>Joins the module to a container as an app does, and writes manifests for the tests.</summary>
internal static class TestHost
{
    internal static readonly string Rid = RuntimeInformation.RuntimeIdentifier;

    /// <summary>Runs <paramref name="register"/> after the services that the app adds first.</summary>
    internal static IUpdaterProvider Resolve(Action<ModuleServiceContext> register, params ServiceDescriptor[] first)
    {
        var services = new ServiceCollection();
        services.Add(first);
        register(new ModuleServiceContext(services));
        return services.BuildServiceProvider().GetRequiredKeyedService<IUpdaterProvider>("Manifest");
    }

    internal static object Release(string version, string channel, string rid, string url) =>
        new { version, channel, notesMarkdown = "Notes " + version, packages = new[] { new { runtimeIdentifier = rid, url } } };

    internal static string ManifestJson(params object[] releases) =>
        JsonSerializer.Serialize(new { appId = "demo", releases });

    /// <summary>A new folder holding manifest.json with the given text.</summary>
    internal static string Feed(string manifest)
    {
        var folder = Directory.CreateTempSubdirectory().FullName;
        File.WriteAllText(Path.Combine(folder, "manifest.json"), manifest);
        return folder;
    }
}

/// <summary>Records the start info instead of starting the applier.</summary>
internal sealed class RecordingLauncher : ManifestUpdateApplierLauncher
{
    internal ProcessStartInfo? Started { get; private set; }

    internal override Process? Start(ProcessStartInfo startInfo)
    {
        Started = startInfo;
        return Process.GetCurrentProcess();
    }
}
