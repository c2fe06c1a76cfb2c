/*
 * Wraps two caller-supplied delegates, one opening the manifest stream and one opening a package
 * stream by URL, so retrieval can be swapped without changing callers. The constructor rejects
 * null delegates, and both public methods check the cancellation token before delegating.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Ixvidor.Updater.Manifest;

/// <summary>Injectable source callbacks for manifest and package retrieval.</summary>
public sealed class ManifestUpdaterSourceContext
{
    private readonly Func<CancellationToken, Task<Stream>> _openManifest;
    private readonly Func<string, CancellationToken, Task<Stream>> _openPackage;

    public ManifestUpdaterSourceContext(
        Func<CancellationToken, Task<Stream>> openManifest,
        Func<string, CancellationToken, Task<Stream>> openPackage)
    {
        _openManifest = openManifest ?? throw new ArgumentNullException(nameof(openManifest));
        _openPackage = openPackage ?? throw new ArgumentNullException(nameof(openPackage));
    }

    /// <summary>
    /// Init-only, and no member of this class reads it.
    /// </summary>
    public string RuntimeIdentifier { get; init; }

    public Task<Stream> OpenManifestAsync(CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        return _openManifest(cancellationToken);
    }

    public Task<Stream> OpenPackageAsync(string packageUrl, CancellationToken cancellationToken = default)
    {
        // A null, empty or whitespace URL throws here, before the token is checked or the delegate
        // runs.
        ArgumentException.ThrowIfNullOrWhiteSpace(packageUrl);
        cancellationToken.ThrowIfCancellationRequested();
        return _openPackage(packageUrl, cancellationToken);
    }
}
