/*
 * Registers a "Manifest" updater provider on a module's services and records where manifests come
 * from: HTTP, a local directory, or a custom source type. Each public method first calls
 * RegisterManifestProvider, then stores its source choice and optional configure callback on the
 * shared options store from ManifestUpdaterOptionsStore.GetOrCreate. The provider itself is
 * created by that store when the updater module invokes the registered factory.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Ixvidor.Core;
using Ixvidor.Updater;
using Ixvidor.Updater.Manifest.Internal;

namespace Ixvidor.Updater.Manifest;

public static class ManifestUpdaterModuleServiceContextExtensions
{
    public static ModuleServiceContext AddManifestUpdater(
        this ModuleServiceContext context,
        Action<ManifestUpdaterOptions>? configure = null)
    {
        RegisterManifestProvider(context);
        ManifestUpdaterOptionsStore.GetOrCreate(context.Services)
            .UseHttp(configure);
        return context;
    }

    public static ModuleServiceContext AddManifestUpdaterLocalDirectory(
        this ModuleServiceContext context,
        string path,
        Action<ManifestUpdaterOptions>? configure = null)
    {
        RegisterManifestProvider(context);
        ManifestUpdaterOptionsStore.GetOrCreate(context.Services)
            .UseLocalDirectory(path, configure);
        return context;
    }

    public static ModuleServiceContext UseManifestSource<
        [System.Diagnostics.CodeAnalysis.DynamicallyAccessedMembers(
            System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicConstructors)]
        TSource>(
        this ModuleServiceContext context,
        Action<ManifestUpdaterOptions>? configure = null)
        where TSource : class, IManifestUpdaterSource
    {
        RegisterManifestProvider(context);
        // TryAdd keeps repeated calls from adding a second registration; the
        // constructor-preserving attribute on TSource supports creating it from this registration.
        context.Services.TryAddSingleton<TSource>();
        ManifestUpdaterOptionsStore.GetOrCreate(context.Services)
            .UseCustomSource<TSource>(configure);
        return context;
    }

    private static void RegisterManifestProvider(ModuleServiceContext context)
    {
        ArgumentNullException.ThrowIfNull(context);

        // Gets or creates the shared store before any source is chosen; the factory below resolves
        // it by type.
        ManifestUpdaterOptionsStore.GetOrCreate(context.Services);
        context.Services.TryAddSingleton<ManifestUpdateApplierLauncher>();
        // The static factory captures nothing and reads everything from the container.
        UpdaterModule.RegisterProvider(
            context,
            "Manifest",
            static services => services
                .GetRequiredService<ManifestUpdaterOptionsStore>()
                .CreateProvider(services));
    }
}
