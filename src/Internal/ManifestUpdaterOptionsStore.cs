using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Ixvidor.Updater.Manifest.Internal;

/// <summary>
/// Keeps what the last registration call chose, the configure callback and how the source context
/// is made, and builds the provider from it when the container first asks.
/// </summary>
internal sealed class ManifestUpdaterOptionsStore
{
    private Action<ManifestUpdaterOptions>? _configure;
    private Func<IServiceProvider, ManifestUpdaterOptions, ManifestUpdaterSourceContext> _createSourceContext = null!;

    /// <summary>
    /// Returns the store already in the collection, so every registration call shares one.
    /// </summary>
    internal static ManifestUpdaterOptionsStore GetOrCreate(IServiceCollection services)
    {
        if (services.FirstOrDefault(descriptor => descriptor.ServiceType == typeof(ManifestUpdaterOptionsStore))
            ?.ImplementationInstance is ManifestUpdaterOptionsStore store)
        {
            return store;
        }

        store = new ManifestUpdaterOptionsStore();
        services.AddSingleton(store);
        return store;
    }

    internal void UseHttp(Action<ManifestUpdaterOptions>? configure)
    {
        Use(configure, (_, options) => ManifestSourceContexts.CreateHttp(options.ManifestUrl));
    }

    internal void UseLocalDirectory(string path, Action<ManifestUpdaterOptions>? configure)
    {
        Use(configure, (_, _) => ManifestSourceContexts.CreateLocalDirectory(path));
    }

    internal void UseCustomSource<TSource>(Action<ManifestUpdaterOptions>? configure)
        where TSource : class, IManifestUpdaterSource
    {
        Use(configure, (services, options) => services.GetRequiredService<TSource>().CreateContext(options));
    }

    internal IUpdaterProvider CreateProvider(IServiceProvider services)
    {
        // Configuration comes first, so the configure callback can override any bound value.
        var options = new ManifestUpdaterOptions();
        services.GetService<IConfiguration>()?.GetSection(ManifestSourceContexts.SectionName).Bind(options);
        _configure?.Invoke(options);
        return new ManifestUpdateProvider(
            options,
            _createSourceContext(services, options),
            services.GetRequiredService<ManifestUpdateApplierLauncher>());
    }

    private void Use(
        Action<ManifestUpdaterOptions>? configure,
        Func<IServiceProvider, ManifestUpdaterOptions, ManifestUpdaterSourceContext> createSourceContext)
    {
        _configure = configure;
        _createSourceContext = createSourceContext;
    }
}
