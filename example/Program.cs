// The host's part, and no more: registers the manifest updater on a module's services as the
// framework would, then runs check, download and apply as the updater module would.
using Ixvidor.Core;
using Ixvidor.Updater;
using Ixvidor.Updater.Manifest;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

var configuration = new ConfigurationBuilder().AddCommandLine(args).Build();
var services = new ServiceCollection().AddSingleton<IConfiguration>(configuration);
var context = new ModuleServiceContext(services);
if (configuration["Folder"] is { } folder)
{
    context.AddManifestUpdaterLocalDirectory(folder);
}
else
{
    context.AddManifestUpdater();
}

var provider = services.BuildServiceProvider().GetRequiredKeyedService<IUpdaterProvider>("Manifest");
var release = await provider.CheckForUpdateAsync(configuration["CurrentVersion"] ?? "0.0.0");
if (release is null)
{
    Console.WriteLine("No update.");
    return;
}

Console.WriteLine($"Update {release.Version} (mandatory: {release.Mandatory}): {release.NotesMarkdown}");
var stateDirectory = configuration["UpdaterManifest:StateDirectory"];
await provider.DownloadAsync(release);
Console.WriteLine($"Package downloaded into {stateDirectory}");
provider.Apply(release);
Console.WriteLine($"Apply plan written to {Path.Combine(stateDirectory!, "apply-plan.json")}; UpdateApplier started.");
