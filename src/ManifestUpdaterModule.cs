using System.Collections.Generic;
using Ixvidor.Core;

namespace Ixvidor.Updater.Manifest;

/// <summary>Manifest update distribution and apply handoff module.</summary>
public sealed class ManifestUpdaterModule : IIxvidorModule
{
    /// <summary>
    /// Lists UpdaterModule as the one module this module depends on.
    /// </summary>
    public static IReadOnlyList<ModuleDependency> Dependencies => [ModuleDependency.Of<UpdaterModule>()];
}
