/*
 * Runs the whole check, download and apply path through a container three ways: from an HTTP feed
 * served by an in-process listener, from a local folder, and from a custom source. A recording
 * launcher keeps the start info instead of starting a process, so the tests read that and the
 * files left in the state directory.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using Ixvidor.Updater.Manifest.Internal;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using static Ixvidor.Updater.Manifest.Tests.TestHost;

namespace Ixvidor.Updater.Manifest.Tests;

public class JobTests
{
    [Fact]
    public async Task OverHttpTheNewestFittingReleaseIsDownloadedAndApplied()
    {
        // Binding to port 0 lets the system choose a free port; the probe stops so HttpListener
        // can take that port.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/feed/";
        probe.Stop();
        // Only 1.2.0 fits: 1.1.0 is older, Stable differs only in case, 1.3.0 is for another
        // runtime and 2.0.0 is on beta. Only its package is served.
        var files = new Dictionary<string, string>
        {
            ["/feed/manifest.json"] = ManifestJson(
                Release("1.1.0", "stable", Rid, "pkg/old.zip"),
                Release("1.2.0", "Stable", Rid, "pkg/app.zip"),
                Release("1.3.0", "stable", "other-rid", "pkg/other.zip"),
                Release("2.0.0", "beta", Rid, "pkg/beta.zip")),
            ["/feed/pkg/app.zip"] = "package",
        };
        using var listener = new HttpListener();
        listener.Prefixes.Add(url);
        listener.Start();
        var serving = Task.Run(async () =>
        {
            // Answers exactly two requests, the manifest and the package, and then ends; an
            // unknown path gets 404 with an empty body.
            for (var i = 0; i < files.Count; i++)
            {
                var context = await listener.GetContextAsync();
                context.Response.StatusCode = files.TryGetValue(context.Request.Url!.AbsolutePath, out var body) ? 200 : 404;
                await context.Response.OutputStream.WriteAsync(Encoding.UTF8.GetBytes(body ?? ""));
                context.Response.Close();
            }
        });
        var state = Directory.CreateTempSubdirectory().FullName;
        var applier = Path.Combine(state, "applier");
        // The applier file must exist, as the launcher refuses a missing one.
        File.WriteAllText(applier, "");
        var launcher = new RecordingLauncher();
        var provider = Resolve(
            context => context.AddManifestUpdater(options =>
            {
                options.ManifestUrl = url + "manifest.json";
                options.AppId = "demo";
                options.StateDirectory = state;
                options.UpdateApplierPath = applier;
                options.Culture = "de-DE";
            }),
            new ServiceDescriptor(typeof(ManifestUpdateApplierLauncher), launcher));

        var release = await provider.CheckForUpdateAsync("1.0.0");
        await provider.DownloadAsync(release!);
        provider.Apply(release!);
        // Waiting here ends only once the listener has answered two requests.
        await serving;

        Assert.Equal(("1.2.0", "Notes 1.2.0"), (release!.Version, release.NotesMarkdown));
        Assert.Equal("package", File.ReadAllText(Path.Combine(state, "app.zip")));
        var planPath = Path.Combine(state, "apply-plan.json");
        Assert.Contains("\"currentVersion\":\"1.0.0\"", File.ReadAllText(planPath));
        // The last six arguments carry the plan path, the ui mode and the culture set above.
        Assert.Equal(["--plan", planPath, "--ui", "auto", "--culture", "de-DE"], launcher.Started!.ArgumentList.TakeLast(6));
    }

    [Fact]
    public async Task FromALocalFolderThePackageIsDownloadedAndOneOutsideItRefused()
    {
        var feed = Feed(ManifestJson(Release("1.1.0", "stable", Rid, "app.zip")));
        File.WriteAllText(Path.Combine(feed, "app.zip"), "package");
        var provider = Resolve(context => context.AddManifestUpdaterLocalDirectory(feed, options =>
        {
            options.AppId = "demo";
            options.StateDirectory = Path.Combine(feed, "state");
        }));

        await provider.DownloadAsync((await provider.CheckForUpdateAsync("1.0.0"))!);
        // The new manifest points the package outside the folder; the check still offers it, and
        // only the download refuses it.
        File.WriteAllText(Path.Combine(feed, "manifest.json"), ManifestJson(Release("1.2.0", "stable", Rid, "../x")));
        var outside = await provider.CheckForUpdateAsync("1.0.0");

        Assert.Equal("package", File.ReadAllText(Path.Combine(feed, "state", "app.zip")));
        await Assert.ThrowsAsync<UpdaterException>(() => provider.DownloadAsync(outside!));
    }

    [Fact]
    public async Task ACustomSourceTakesConfiguredOptionsAndDecidesTheRuntime()
    {
        // 1.2.0 is newer, but FileSource reports custom-rid, so only 1.1.0 has a fitting package.
        var feed = Feed(ManifestJson(
            Release("1.1.0", "stable", "custom-rid", "custom.zip"),
            Release("1.2.0", "stable", Rid, "app.zip")));
        // Options come from keys under UpdaterManifest, as no configure callback is given.
        var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["UpdaterManifest:ManifestUrl"] = Path.Combine(feed, "manifest.json"),
            ["UpdaterManifest:AppId"] = "demo",
        }).Build();
        var provider = Resolve(
            context => context.UseManifestSource<FileSource>(),
            new ServiceDescriptor(typeof(IConfiguration), configuration));

        Assert.Equal("1.1.0", (await provider.CheckForUpdateAsync("1.0.0"))!.Version);
    }

    /// <summary>Reads the manifest from the file that ManifestUrl names, for a runtime of its own.</summary>
    private sealed class FileSource : IManifestUpdaterSource
    {
        /// <summary>
        /// Downloads are never made here, so the package opener only throws.
        /// </summary>
        public ManifestUpdaterSourceContext CreateContext(ManifestUpdaterOptions options) => new(
            _ => Task.FromResult<Stream>(File.OpenRead(options.ManifestUrl)),
            (_, _) => throw new NotSupportedException()) { RuntimeIdentifier = "custom-rid" };
    }
}
