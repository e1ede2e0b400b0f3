// Stand-in for the host platform's module contracts: only the members the module uses.
using MelnoLia.AMS.Models;

namespace MelnoLia.AMS.Interfaces;

/// <summary>A module the host loads, initializes and lists in its menu.</summary>
public interface IAppModule
{
    string Name { get; }
    Version Version { get; }
    string Description { get; }
    bool Enabled { get; set; }
    string Icon { get; }
    List<string> Dependencies { get; }
    List<ModuleEndPoint> EndPoints { get; }
    List<ModuleWidget> Widgets { get; }
    IModuleSearchProvider? SearchProvider { get; }
    IModuleTest? Tests { get; }
    bool IsPlatformAdminOnly { get; }
    Task InitializeAsync(ModuleContext context);
    Task DisposeAsync();
}

public interface IModuleSearchProvider
{
}

public interface IModuleTest
{
}
