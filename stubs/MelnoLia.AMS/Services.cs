// Stand-in for the host platform's services: only the members the module uses.
using MelnoLia.AMS.Interfaces;

namespace MelnoLia.AMS.Services;

/// <summary>The host's domain (tenant) store.</summary>
public interface IDomainService
{
    Task<DomainInfo?> GetDomainByIdAsync(string id);
    Task<DomainInfo?> ResolveDomainAsync(string hostname);
    Task<DomainInfo> CreateDomainAsync(CreateDomainRequest request);
    Task SetDomainModulesAsync(string id, IEnumerable<string> moduleIds);
    IEnumerable<string> GetEnabledModulesForDomain(string id);
    Task RefreshCacheAsync();
    Task RefreshPlatformConfigurationAsync();
    Task<(bool Success, string? Error)> TestDatabaseConnectionAsync(string connectionString, string provider);
}

public class DomainInfo
{
    public string Id { get; set; } = "";
    public string Hostname { get; set; } = "";
    public string DisplayName { get; set; } = "";
    public bool IsActive { get; set; } = true;
    public string DatabaseProvider { get; set; } = "SQLite";
    public string? ConnectionString { get; set; }
    public string? ProductId { get; set; }
    public string? PublicThemeId { get; set; }
    public List<string> EnabledModuleIds { get; set; } = [];
}

public class CreateDomainRequest
{
    public string Hostname { get; set; } = "";
    public string DisplayName { get; set; } = "";
    public string DatabaseProvider { get; set; } = "SQLite";
    public string ConnectionString { get; set; } = "";
    public bool IsActive { get; set; } = true;
    public List<string> EnabledModuleIds { get; set; } = [];
}

/// <summary>The modules the host has loaded, by name.</summary>
public class ModuleRegistry
{
    public Dictionary<string, IAppModule> Modules { get; } = new();
}

/// <summary>The platform's enabled modules, as loaded from its configuration.</summary>
public class DomainContext
{
    public List<string> EnabledModuleIds { get; set; } = [];
    public bool IsPlatformConfigurationLoaded { get; set; }
}

/// <summary>Sets each registered module's Enabled from DomainContext; platform-admin-only modules stay enabled.</summary>
public class ModuleStateSynchronizationService(ModuleRegistry registry, DomainContext context)
{
    public Task SynchronizeModuleStatesAsync()
    {
        foreach (var module in registry.Modules.Values)
        {
            module.Enabled = module.IsPlatformAdminOnly || context.EnabledModuleIds.Contains(module.Name);
        }
        return Task.CompletedTask;
    }
}

/// <summary>The access token of the signed-in user's circuit; the stand-in sign-in gives none.</summary>
public class CircuitAuthTokenHolder
{
    public string? AccessToken { get; set; }
}
