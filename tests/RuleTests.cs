/*
 * Checks version precedence and parsing, the provider's refusals and the launcher's checks on its
 * inputs, each without any network.
 */
using Ixvidor.Updater.Manifest.Internal;
using static Ixvidor.Updater.Manifest.Tests.TestHost;

namespace Ixvidor.Updater.Manifest.Tests;

public class RuleTests
{
    /// <summary>
    /// Each pair is lower then higher: pre-release below release, numeric 9 below 10, numeric below
    /// alphanumeric, alpha.b below beta by ordinal order, and fewer identifiers below more.
    /// </summary>
    [Theory]
    [InlineData("1.0.0-alpha", "1.0.0")]
    [InlineData("1.9.0", "1.10.0")]
    [InlineData("1.0.0-2", "1.0.0-10")]
    [InlineData("1.0.0-9", "1.0.0-alpha")]
    [InlineData("1.0.0-alpha.b", "1.0.0-beta")]
    [InlineData("1.0.0-alpha", "1.0.0-alpha.1")]
    public void SemanticVersionsFollowPrecedence(string lower, string higher)
    {
        Assert.True(SemanticVersionValue.Parse(lower).CompareTo(SemanticVersionValue.Parse(higher)) < 0);
    }

    [Fact]
    public void SemanticVersionsIgnoreBuildMetadataAndRefuseOtherForms()
    {
        Assert.Equal(0, SemanticVersionValue.Parse("1.0.0-rc+a").CompareTo(SemanticVersionValue.Parse("1.0.0-rc+b")));
        Assert.Throws<UpdaterException>(() => SemanticVersionValue.Parse("1.0"));
        Assert.Throws<UpdaterException>(() => SemanticVersionValue.Parse("01.0.0"));
    }

    [Fact]
    public async Task CheckFindsNothingNewerRefusesAnotherAppAndApplyNeedsADownload()
    {
        var feed = Feed(ManifestJson(Release("1.1.0", "stable", Rid, "app.zip")));
        // Builds a fresh provider for each call, with the same folder and only the app id
        // changing.
        IUpdaterProvider For(string appId) => Resolve(context =>
            context.AddManifestUpdaterLocalDirectory(feed, options => options.AppId = appId));

        // Nothing is newer than the current 1.1.0.
        Assert.Null(await For("demo").CheckForUpdateAsync("1.1.0"));
        await Assert.ThrowsAsync<UpdaterException>(() => For("other").CheckForUpdateAsync("1.0.0"));
        var release = await For("demo").CheckForUpdateAsync("1.0.0");
        // The release was never downloaded, so Apply throws.
        Assert.Throws<UpdaterException>(() => For("demo").Apply(release!));
    }

    [Fact]
    public void ANonHttpManifestUrlIsRefused()
    {
        // Refused while the provider is built from its options, before any check.
        Assert.Throws<UpdaterException>(() => Resolve(context =>
            context.AddManifestUpdater(options => options.ManifestUrl = "file:///tmp/manifest.json")));
    }

    [Fact]
    public void TheLauncherRefusesAMissingApplierAndSendsNoBlankCulture()
    {
        var applier = Path.GetTempFileName();
        var launcher = new RecordingLauncher();

        // A blank culture is accepted but leaves --culture out of the arguments.
        launcher.Launch(applier, "plan.json", " ");

        Assert.Throws<UpdaterException>(() => launcher.Launch(applier + ".missing", "plan.json", "de-DE"));
        Assert.DoesNotContain("--culture", launcher.Started!.ArgumentList);
    }
}
