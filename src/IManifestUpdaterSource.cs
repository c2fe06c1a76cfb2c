namespace Ixvidor.Updater.Manifest;

/// <summary>
/// A manifest source of the caller's own, registered with UseManifestSource and resolved from the
/// container.
/// </summary>
public interface IManifestUpdaterSource
{
    ManifestUpdaterSourceContext CreateContext(ManifestUpdaterOptions options);
}
