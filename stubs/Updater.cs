// Stand-in for the general updater module (Ixvidor.Updater), which is not to be had: only the
// provider contract and the members that the manifest updater module and its example call.
using Ixvidor.Core;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace Ixvidor.Updater;

/// <summary>The updater module; providers register under a name.</summary>
public sealed class UpdaterModule : IIxvidorModule
{
    /// <summary>
    /// Adds the provider factory as a keyed singleton under <paramref name="name"/>; a second call
    /// with the same name adds nothing.
    /// </summary>
    public static void RegisterProvider(
        ModuleServiceContext context,
        string name,
        Func<IServiceProvider, IUpdaterProvider> factory)
    {
        context.Services.TryAddKeyedSingleton(name, (services, _) => factory(services));
    }
}

/// <summary>Checks for, downloads and applies releases from one update source.</summary>
public interface IUpdaterProvider
{
    Task<UpdateRelease?> CheckForUpdateAsync(string currentVersion, CancellationToken cancellationToken = default);

    Task DownloadAsync(UpdateRelease release, CancellationToken cancellationToken = default);

    void Apply(UpdateRelease release);
}

/// <summary>A release found by a provider; ProviderState carries the provider's own data.</summary>
public sealed record UpdateRelease(string Version, string? NotesMarkdown, bool Mandatory, object ProviderState);

public sealed class UpdaterException(string message) : Exception(message);
