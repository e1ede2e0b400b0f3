// Stand-in for the host platform's domain service and stores: one in-memory store of the domains, the
// platform configuration, the active product and the public themes, shared by the host's APIs.
using System.Text.Json.Nodes;
using MelnoLia.AMS.Data;
using MelnoLia.AMS.Services;
using Microsoft.EntityFrameworkCore;

namespace MelnoLia.AMS.Host;

public class HostStore(DomainContext domainContext, IConfiguration configuration) : IDomainService
{
    private readonly List<DomainInfo> _domains = [];

    public JsonObject PlatformConfiguration { get; } = new()
    {
        ["id"] = "platform", ["hostname"] = "", ["displayName"] = "Platform Admin", ["enabledModuleIds"] = new JsonArray(), ["isActive"] = true
    };

    public string? ActiveProductId { get; set; }

    public List<PublicTheme> Themes { get; } = configuration.GetSection("PublicThemes:Templates").Get<List<PublicTheme>>() ?? [];

    public List<DomainInfo> GetDomains()
    {
        lock (_domains) return _domains.ToList();
    }

    /// <summary>Adds a domain; its hostname must be set and not yet used.</summary>
    public DomainInfo Add(DomainInfo domain)
    {
        lock (_domains)
        {
            if (string.IsNullOrWhiteSpace(domain.Hostname))
                throw new InvalidOperationException("Hostname is required");
            if (_domains.Any(d => SameHost(d, domain.Hostname)))
                throw new InvalidOperationException($"Hostname '{domain.Hostname}' is already used");
            _domains.Add(domain);
            return domain;
        }
    }

    public bool Remove(string id)
    {
        lock (_domains) return _domains.RemoveAll(d => d.Id == id) > 0;
    }

    public Task<DomainInfo?> GetDomainByIdAsync(string id)
    {
        lock (_domains) return Task.FromResult(_domains.FirstOrDefault(d => d.Id == id));
    }

    public Task<DomainInfo?> ResolveDomainAsync(string hostname)
    {
        lock (_domains) return Task.FromResult(_domains.FirstOrDefault(d => SameHost(d, hostname)));
    }

    public Task<DomainInfo> CreateDomainAsync(CreateDomainRequest request) => Task.FromResult(Add(new DomainInfo
    {
        Id = Guid.NewGuid().ToString("N"),
        Hostname = request.Hostname,
        DisplayName = request.DisplayName,
        DatabaseProvider = request.DatabaseProvider,
        ConnectionString = request.ConnectionString,
        IsActive = request.IsActive,
        EnabledModuleIds = request.EnabledModuleIds.ToList()
    }));

    public async Task SetDomainModulesAsync(string id, IEnumerable<string> moduleIds)
    {
        var domain = await GetDomainByIdAsync(id) ?? throw new InvalidOperationException($"Domain not found: {id}");
        domain.EnabledModuleIds = moduleIds.ToList();
    }

    public IEnumerable<string> GetEnabledModulesForDomain(string id)
    {
        lock (_domains) return _domains.FirstOrDefault(d => d.Id == id)?.EnabledModuleIds.ToList() ?? [];
    }

    /// <summary>The store is the only copy, so there is no cache to refresh.</summary>
    public Task RefreshCacheAsync() => Task.CompletedTask;

    public Task RefreshPlatformConfigurationAsync()
    {
        domainContext.EnabledModuleIds = PlatformConfiguration["enabledModuleIds"]?.AsArray()
            .Select(id => id!.GetValue<string>()).ToList() ?? [];
        domainContext.IsPlatformConfigurationLoaded = true;
        return Task.CompletedTask;
    }

    public async Task<(bool Success, string? Error)> TestDatabaseConnectionAsync(string connectionString, string provider)
    {
        try
        {
            await using var db = CreateTenantDbContext(provider, connectionString);
            await db.Database.OpenConnectionAsync();
            return (true, null);
        }
        catch (Exception ex)
        {
            return (false, ex.Message);
        }
    }

    /// <summary>A tenant database, with the provider switch the module's TestDataService makes.</summary>
    public static TenantDbContext CreateTenantDbContext(string provider, string? connectionString)
    {
        var options = new DbContextOptionsBuilder<TenantDbContext>();
        _ = provider.ToLowerInvariant() switch
        {
            "postgresql" or "postgres" or "npgsql" => options.UseNpgsql(connectionString),
            "sqlserver" or "mssql" => options.UseSqlServer(connectionString),
            _ => options.UseSqlite(connectionString)
        };
        return new TenantDbContext(options.Options);
    }

    private static bool SameHost(DomainInfo domain, string hostname) =>
        string.Equals(domain.Hostname, hostname, StringComparison.OrdinalIgnoreCase);
}

public class PublicTheme
{
    public string Id { get; set; } = "";
    public string Name { get; set; } = "";
    public string? BrandName { get; set; }
    public string? PrimaryColor { get; set; }
    public string? AccentColor { get; set; }
    public bool IsTemplate { get; set; }
    public bool IsActive { get; set; }
    public string? DomainId { get; set; }
    public string? SourceTemplateId { get; set; }
}
