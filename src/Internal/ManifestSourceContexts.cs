/*
 * Builds source contexts that pair a manifest stream opener with a package stream opener taking a
 * URL read from the manifest. The HTTP variant fetches both through one shared client and resolves
 * relative package URLs against the manifest URL. The local variant reads from disk and opens only
 * package paths that resolve inside the manifest's directory.
 */
using System.Net.Http;

namespace Ixvidor.Updater.Manifest.Internal;

internal static class ManifestSourceContexts
{
    internal const string SectionName = "UpdaterManifest";

    /// <summary>
    /// One static instance is reused by every HTTP context and every request.
    /// </summary>
    private static readonly HttpClient HttpClient = new();

    internal static ManifestUpdaterSourceContext CreateHttp(string manifestUrl)
    {
        // Relative URLs and schemes other than http or https, such as ftp, are rejected before any
        // request is made.
        if (!Uri.TryCreate(manifestUrl, UriKind.Absolute, out var manifestUri)
            || (manifestUri.Scheme != Uri.UriSchemeHttp && manifestUri.Scheme != Uri.UriSchemeHttps))
        {
            throw new UpdaterException("Manifest URL must be an absolute HTTP or HTTPS URL.");
        }

        return new ManifestUpdaterSourceContext(
            cancellationToken => HttpClient.GetStreamAsync(manifestUri, cancellationToken),
            (packageUrl, cancellationToken) =>
            {
                var packageUri = ResolvePackageUri(manifestUri, packageUrl);
                return HttpClient.GetStreamAsync(packageUri, cancellationToken);
            });
    }

    internal static ManifestUpdaterSourceContext CreateLocalDirectory(string path)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(path);

        var fullPath = Path.GetFullPath(path);
        // An existing directory means reading its manifest.json; any other path is taken as the
        // manifest file itself, even if it does not exist.
        var manifestPath = Directory.Exists(fullPath)
            ? Path.Combine(fullPath, "manifest.json")
            : fullPath;
        var baseDirectory = Path.GetDirectoryName(manifestPath)
            ?? throw new UpdaterException("Manifest local directory cannot be determined.");

        return new ManifestUpdaterSourceContext(
            cancellationToken =>
            {
                cancellationToken.ThrowIfCancellationRequested();
                return Task.FromResult<Stream>(File.OpenRead(manifestPath));
            },
            (packageUrl, cancellationToken) =>
            {
                cancellationToken.ThrowIfCancellationRequested();
                // Rooted paths and absolute URIs are refused first, since Path.Combine would
                // discard baseDirectory for a rooted second argument.
                if (Path.IsPathRooted(packageUrl) || Uri.TryCreate(packageUrl, UriKind.Absolute, out _))
                {
                    throw new UpdaterException("Manifest local package URL must be a relative path.");
                }

                var packagePath = Path.GetFullPath(Path.Combine(baseDirectory, packageUrl));
                // Catches parent segments: base /srv/m with ../x resolves to /srv/x and fails.
                if (!IsInsideDirectory(packagePath, baseDirectory))
                {
                    throw new UpdaterException("Manifest local package URL must stay inside the manifest directory.");
                }

                return Task.FromResult<Stream>(File.OpenRead(packagePath));
            });
    }

    private static Uri ResolvePackageUri(Uri manifestUri, string packageUrl)
    {
        // An absolute package URL is used as given; a relative one resolves against the manifest
        // URI, replacing its last segment.
        return Uri.TryCreate(packageUrl, UriKind.Absolute, out var absoluteUri)
            ? absoluteUri
            : new Uri(manifestUri, packageUrl);
    }

    private static bool IsInsideDirectory(string path, string directory)
    {
        var comparison = OperatingSystem.IsWindows()
            ? StringComparison.OrdinalIgnoreCase
            : StringComparison.Ordinal;
        var normalizedPath = Path.TrimEndingDirectorySeparator(Path.GetFullPath(path));
        var normalizedDirectory = Path.TrimEndingDirectorySeparator(Path.GetFullPath(directory));
        // The appended separator stops a sibling such as /srv/m2 from matching /srv/m; the
        // directory itself never counts as inside.
        return normalizedPath.StartsWith(
            normalizedDirectory + Path.DirectorySeparatorChar,
            comparison);
    }
}
