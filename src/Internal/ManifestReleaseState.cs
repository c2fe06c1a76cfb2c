/*
 * Holds one release being processed: the source context, the chosen release and package, the
 * runtime identifier and the current version are fixed when it is constructed, and only the
 * downloaded package path changes later.
 */
namespace Ixvidor.Updater.Manifest.Internal;

internal sealed class ManifestReleaseState
{
    internal ManifestReleaseState(
        ManifestUpdaterSourceContext sourceContext,
        ManifestRelease release,
        ManifestPackage package,
        string runtimeIdentifier,
        SemanticVersionValue currentVersion)
    {
        SourceContext = sourceContext;
        Release = release;
        Package = package;
        RuntimeIdentifier = runtimeIdentifier;
        CurrentVersion = currentVersion;
    }

    internal ManifestUpdaterSourceContext SourceContext { get; }

    internal ManifestRelease Release { get; }

    internal ManifestPackage Package { get; }

    internal string RuntimeIdentifier { get; }

    internal SemanticVersionValue CurrentVersion { get; }

    /// <summary>
    /// Starts null and is the only settable member, so it stays null until some caller assigns it.
    /// </summary>
    internal string? DownloadedPackagePath { get; set; }
}
