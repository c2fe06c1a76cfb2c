// Stand-in for the Ixvidor.Core framework, which is not to be had: only the members that the
// manifest updater module and its example call.
using Microsoft.Extensions.DependencyInjection;

namespace Ixvidor.Core;

/// <summary>Marks a module that the framework can load.</summary>
public interface IIxvidorModule;

/// <summary>Names a module that another module depends on.</summary>
public sealed record ModuleDependency(Type ModuleType)
{
    public static ModuleDependency Of<TModule>() where TModule : IIxvidorModule => new(typeof(TModule));
}

/// <summary>A module's view of the app's services while it registers its own.</summary>
public sealed class ModuleServiceContext(IServiceCollection services)
{
    public IServiceCollection Services { get; } = services;
}
