/*
 * Settable configuration for the manifest updater; only Channel and TimeoutSeconds carry defaults,
 * and every other member stays null until assigned.
 */
namespace Ixvidor.Updater.Manifest;

/// <summary>Manifest updater options.</summary>
public sealed class ManifestUpdaterOptions
{
    public string ManifestUrl { get; set; }

    /// <summary>
    /// Falls back to "stable" when the caller leaves it unset.
    /// </summary>
    public string Channel { get; set; } = "stable";

    public string AppId { get; set; }

    public string InstallDirectory { get; set; }

    public string StateDirectory { get; set; }

    public string InfrastructureDirectory { get; set; }

    public string EntryPoint { get; set; }

    public string UpdateApplierPath { get; set; }

    /// <summary>
    /// Whole seconds; the default 120 means two minutes.
    /// </summary>
    public int TimeoutSeconds { get; set; } = 120;

    public string BootstrapAssetDirectory { get; set; }

    public string Culture { get; set; }
}
