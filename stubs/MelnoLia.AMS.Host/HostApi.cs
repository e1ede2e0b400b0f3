// Stand-in for the host platform's HTTP APIs that the module's pages call: domains, deployment mode,
// the product library, the platform configuration and the public themes.
using System.Text.Json.Nodes;
using MelnoLia.AMS.Services;

namespace MelnoLia.AMS.Host;

public static class HostApi
{
    /// <summary>A domain as the pages send it; a field left out (null) is not changed.</summary>
    public record DomainBody(string? Hostname, string? DisplayName, bool? IsActive, string? DatabaseProvider,
        string? ConnectionString, string? ProductId, string? PublicThemeId, List<string>? EnabledModules)
    {
        public DomainInfo ApplyTo(DomainInfo domain)
        {
            domain.Hostname = Hostname ?? domain.Hostname;
            domain.DisplayName = DisplayName ?? domain.DisplayName;
            domain.IsActive = IsActive ?? domain.IsActive;
            domain.DatabaseProvider = DatabaseProvider ?? domain.DatabaseProvider;
            domain.ConnectionString = ConnectionString ?? domain.ConnectionString;
            domain.ProductId = ProductId ?? domain.ProductId;
            domain.PublicThemeId = PublicThemeId ?? domain.PublicThemeId;
            domain.EnabledModuleIds = EnabledModules ?? domain.EnabledModuleIds;
            return domain;
        }
    }

    public record CloneRequest(string SourceId, string? DomainId, bool AutoActivate);

    public static void MapHostApi(this WebApplication app)
    {
        var store = app.Services.GetRequiredService<HostStore>();

        var domains = app.MapGroup("/api/domains");
        domains.MapGet("", () => store.GetDomains());
        domains.MapGet("{id}", async (string id) =>
            await store.GetDomainByIdAsync(id) is { } domain ? Results.Ok(domain) : Results.NotFound());
        domains.MapPost("", (DomainBody body) =>
        {
            try
            {
                var domain = store.Add(body.ApplyTo(new DomainInfo { Id = Guid.NewGuid().ToString("N") }));
                return Results.Created($"/api/domains/{domain.Id}", domain);
            }
            catch (InvalidOperationException ex)
            {
                return Results.BadRequest(ex.Message);
            }
        });
        domains.MapPut("{id}", async (string id, DomainBody body) =>
            await store.GetDomainByIdAsync(id) is { } domain ? Results.Ok(body.ApplyTo(domain)) : Results.NotFound());
        domains.MapDelete("{id}", (string id) => store.Remove(id) ? Results.NoContent() : Results.NotFound());

        app.MapGet("/api/deployment/mode", (IConfiguration config) =>
            new { mode = config["MelnoLia:DeploymentMode"] ?? "Single", activeProductId = store.ActiveProductId });

        var products = JsonNode.Parse(File.ReadAllText(Path.Combine(app.Environment.ContentRootPath, "productlibrary.json")))!.AsArray();
        JsonNode? FindProduct(string id) => products.FirstOrDefault(p => (string?)p!["id"] == id);
        app.MapGet("/api/products", () => products);
        app.MapGet("/api/products/{id}", (string id) => FindProduct(id) is { } product ? Results.Ok(product) : Results.NotFound());
        app.MapPost("/api/products/{id}/apply", (string id) =>
        {
            if (FindProduct(id) == null)
                return Results.NotFound(new { success = false, error = $"Product not found: {id}" });
            store.ActiveProductId = id;
            return Results.Ok(new { success = true, requiresRestart = false });
        });

        app.MapGet("/api/platformconfiguration", () => store.PlatformConfiguration);
        app.MapPut("/api/platformconfiguration", (JsonObject body) =>
        {
            foreach (var (name, value) in body)
            {
                store.PlatformConfiguration[name] = value?.DeepClone();
            }
            return store.PlatformConfiguration;
        });

        var themes = app.MapGroup("/api/public-theme");
        themes.MapGet("templates", () => store.Themes.Where(t => t.IsTemplate).ToList());
        themes.MapGet("list", (string? domainId) =>
            store.Themes.Where(t => t.IsTemplate || (domainId != null && t.DomainId == domainId)).ToList());
        themes.MapPost("clone", async (CloneRequest request) =>
        {
            var source = store.Themes.FirstOrDefault(t => t.Id == request.SourceId);
            if (source == null)
                return Results.NotFound($"Theme not found: {request.SourceId}");
            var copy = new PublicTheme
            {
                Id = Guid.NewGuid().ToString("N"), Name = $"{source.Name} (custom)", BrandName = source.BrandName,
                PrimaryColor = source.PrimaryColor, AccentColor = source.AccentColor,
                IsActive = request.AutoActivate, DomainId = request.DomainId, SourceTemplateId = source.Id
            };
            store.Themes.Add(copy);
            if (request.AutoActivate && request.DomainId != null && await store.GetDomainByIdAsync(request.DomainId) is { } domain)
                domain.PublicThemeId = copy.Id;
            return Results.Ok(new { id = copy.Id, name = copy.Name });
        });
        themes.MapDelete("{id}", (string id) =>
        {
            var theme = store.Themes.FirstOrDefault(t => t.Id == id);
            if (theme == null)
                return Results.NotFound($"Theme not found: {id}");
            if (theme.IsTemplate)
                return Results.BadRequest("A template cannot be deleted");
            store.Themes.Remove(theme);
            return Results.NoContent();
        });
    }
}
