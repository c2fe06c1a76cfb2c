/*
 * Plain data classes form a three-level tree: a document with schema version and app id holds
 * releases, and each release holds per-runtime packages, each with a download URL.
 */
namespace Ixvidor.Updater.Manifest.Internal;

internal sealed class ManifestDocument
{
    public int SchemaVersion { get; set; }
    public string AppId { get; set; }
    public ManifestRelease[] Releases { get; set; }
}

internal sealed class ManifestRelease
{
    public string Id { get; set; }
    public string Version { get; set; }
    public string Channel { get; set; }
    public string NotesMarkdown { get; set; }
    public bool Mandatory { get; set; }
    public ManifestPackage[] Packages { get; set; }
}

internal sealed class ManifestPackage
{
    public string RuntimeIdentifier { get; set; }
    public string Url { get; set; }
}
