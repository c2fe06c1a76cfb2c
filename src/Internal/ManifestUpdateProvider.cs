/*
 * Reads a JSON manifest through the source context, offers the newest fitting release, copies its
 * package into the state directory and writes an apply plan before starting the applier. The three
 * calls share one ManifestReleaseState carried on the returned UpdateRelease, so download and
 * apply need the release object that the check returned, and must come in that order.
 */
using System.Runtime.InteropServices;
using System.Text.Json;

namespace Ixvidor.Updater.Manifest.Internal;

/// <summary>
/// The "Manifest" updater provider: picks the newest release on the channel that has a package for
/// this runtime, downloads that package and hands it to UpdateApplier through an apply plan.
/// </summary>
internal sealed class ManifestUpdateProvider(
    ManifestUpdaterOptions options,
    ManifestUpdaterSourceContext sourceContext,
    ManifestUpdateApplierLauncher launcher) : IUpdaterProvider
{
    /// <summary>
    /// Web defaults give camelCase names, so the plan holds keys such as currentVersion, and
    /// manifest keys match without regard to case.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);

    public async Task<UpdateRelease?> CheckForUpdateAsync(string currentVersion, CancellationToken cancellationToken = default)
    {
        var current = SemanticVersionValue.Parse(currentVersion);
        // A runtime named by the source context takes the place of the running one.
        var runtimeIdentifier = sourceContext.RuntimeIdentifier ?? RuntimeInformation.RuntimeIdentifier;

        ManifestDocument? manifest;
        await using (var stream = await sourceContext.OpenManifestAsync(cancellationToken))
        {
            manifest = await JsonSerializer.DeserializeAsync<ManifestDocument>(stream, JsonOptions, cancellationToken);
        }

        // A missing manifest gives a null appId, which fails this check whenever AppId is set.
        if (manifest?.AppId != options.AppId)
        {
            throw new UpdaterException($"Manifest appId '{manifest?.AppId}' does not match '{options.AppId}'.");
        }

        // Only releases on the channel, matched without case, are parsed, so a bad version on
        // another channel is never seen. Each needs a package for exactly this runtime and a
        // higher version. With current 1.0.0 on stable, and releases 1.1.0 stable, 1.2.0 Stable,
        // 1.3.0 for another runtime and 2.0.0 beta, the pick is 1.2.0.
        var chosen = manifest.Releases
            .Where(release => string.Equals(release.Channel, options.Channel, StringComparison.OrdinalIgnoreCase))
            .Select(release => (
                Release: release,
                Version: SemanticVersionValue.Parse(release.Version),
                Package: release.Packages.FirstOrDefault(package => package.RuntimeIdentifier == runtimeIdentifier)))
            .Where(candidate => candidate.Package is not null && candidate.Version.CompareTo(current) > 0)
            .OrderByDescending(candidate => candidate.Version)
            .FirstOrDefault();
        // With no candidate, FirstOrDefault gives the default tuple, whose Release is null.
        if (chosen.Release is null)
        {
            return null;
        }

        return new UpdateRelease(
            chosen.Release.Version,
            chosen.Release.NotesMarkdown,
            chosen.Release.Mandatory,
            new ManifestReleaseState(sourceContext, chosen.Release, chosen.Package!, runtimeIdentifier, current));
    }

    public async Task DownloadAsync(UpdateRelease release, CancellationToken cancellationToken = default)
    {
        var state = (ManifestReleaseState)release.ProviderState;
        Directory.CreateDirectory(options.StateDirectory);
        // The file is named by the URL's last segment, so pkg/app.zip lands as app.zip.
        var packagePath = Path.Combine(options.StateDirectory, Path.GetFileName(state.Package.Url));

        // The source is opened first, so a refused package URL leaves no file behind.
        await using var source = await state.SourceContext.OpenPackageAsync(state.Package.Url, cancellationToken);
        await using (var target = File.Create(packagePath))
        {
            await source.CopyToAsync(target, cancellationToken);
        }

        // Set only after the copy finishes, so a failed copy leaves the release not downloaded for
        // Apply.
        state.DownloadedPackagePath = packagePath;
    }

    public void Apply(UpdateRelease release)
    {
        var state = (ManifestReleaseState)release.ProviderState;
        if (state.DownloadedPackagePath is null)
        {
            throw new UpdaterException("The release must be downloaded before it is applied.");
        }

        // A fixed name, so each apply replaces the previous plan.
        var planPath = Path.Combine(options.StateDirectory, "apply-plan.json");
        var plan = new
        {
            options.AppId,
            state.Release.Version,
            CurrentVersion = state.CurrentVersion.ToString(),
            state.RuntimeIdentifier,
            PackagePath = state.DownloadedPackagePath,
            options.InstallDirectory,
            options.InfrastructureDirectory,
            options.EntryPoint,
            options.BootstrapAssetDirectory,
            options.TimeoutSeconds,
        };
        File.WriteAllText(planPath, JsonSerializer.Serialize(plan, JsonOptions));
        launcher.Launch(options.UpdateApplierPath, planPath, options.Culture);
    }
}
