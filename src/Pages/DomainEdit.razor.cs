/*
 * Drives an admin page for creating or editing one hosted domain: its hostname, database settings,
 * product, enabled modules and public theme. OnInitializedAsync fills the form from the domain
 * service, the "AuthServer" HTTP client and the module registry. The page's handlers then edit the
 * private DomainModel and the _enabledModules set, which are the shared state. Saving copies the
 * set into the model, sends a POST or PUT to the auth server, refreshes the local domain cache and
 * asks the tenant site to drop its own cache before navigating back to the list. Theme calls go to
 * the same auth server, with the current user's identity headers added, and reload the gallery
 * afterwards.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using Radzen;
using Radzen.Blazor;
using MelnoLia.AMS.Interfaces;
using MelnoLia.AMS.Services;
using MelnoLia.Deployment.Admin.Services;
using MelnoLia.Core.Components;
using System.Net.Http.Json;
using System.Text.Json;

namespace MelnoLia.Deployment.Admin.Pages;

[Authorize(Roles = "SuperAdmin")]
public partial class DomainEdit
{
    [Parameter]
    public string? DomainId { get; set; }

    [Inject]
    private ILogger<DomainEdit> Logger { get; set; } = default!;

    [Inject]
    private IDomainService DomainService { get; set; } = default!;

    [Inject]
    private ModuleRegistry ModuleRegistry { get; set; } = default!;

    [Inject]
    private AuthenticationStateProvider AuthStateProvider { get; set; } = default!;

    [Inject]
    private NotificationService NotificationService { get; set; } = default!;

    [Inject]
    private NavigationManager Navigation { get; set; } = default!;

    [Inject]
    private IJSRuntime JS { get; set; } = default!;

    [Inject]
    private CircuitAuthTokenHolder TokenHolder { get; set; } = default!;

    [Inject]
    private IConfiguration Configuration { get; set; } = default!;

    [Inject]
    private IHttpClientFactory HttpClientFactory { get; set; } = default!;

    /// <summary>
    /// Both the literal route value "new" and a missing or empty id count as create mode. For
    /// example, DomainId "abc" gives false, while null, "" or "new" give true; this choice decides
    /// POST versus PUT and whether the theme list is filtered by domain.
    /// </summary>
    private bool _isNew => DomainId == "new" || string.IsNullOrEmpty(DomainId);
    private bool _loading = true;
    private bool _saving;
    private bool _verifying;
    private bool _testingConnection;
    private bool _applyingProduct;
    /// <summary>
    /// Null means no result to show, either untested or a test in progress; true or false is the
    /// outcome of the last test.
    /// </summary>
    private bool? _connectionTestResult;

    private DomainModel _domain = new();
    /// <summary>
    /// Working copy of enabled module ids that the toggles edit; it is written into
    /// _domain.EnabledModuleIds only when saving, and a set makes a repeated add a no-op.
    /// </summary>
    private HashSet<string> _enabledModules = [];
    /// <summary>
    /// Each Value must match the keys in GetConnectionStringPlaceholder and what the domain service
    /// expects, so "SQL Server" is shown while "SqlServer" is stored.
    /// </summary>
    private List<DbProvider> _dbProviders =
    [
        new() { Name = "SQLite", Value = "SQLite" },
        new() { Name = "PostgreSQL", Value = "PostgreSQL" },
        new() { Name = "SQL Server", Value = "SqlServer" }
    ];
    private List<ProductOption> _products = [];
    private bool _loadingThemes;
    private List<ThemeGallery.ThemeInfo> _themeInfos = [];
    private string? _themeError;

    private List<ModuleInfo> _availableModules = [];

    /// <summary>
    /// Shared across instances; case-insensitive binding lets camelCase JSON from the auth server
    /// and tenant sites fill these PascalCase local types.
    /// </summary>
    private static readonly JsonSerializerOptions _jsonOptions = new() { PropertyNameCaseInsensitive = true };

    protected override async Task OnInitializedAsync()
    {
        await LoadDataAsync();
    }

    /// <summary>
    /// The steps run in order: domain, products, themes, then modules. LoadThemesAsync reads
    /// DomainId to filter its query, and _loading is cleared in finally even if a step throws.
    /// </summary>
    private async Task LoadDataAsync()
    {
        _loading = true;

        try
        {
            // Load domain if editing
            if (!_isNew)
            {
                var domain = await DomainService.GetDomainByIdAsync(DomainId!);
                // When the id is not found, the form keeps the blank defaults of a new DomainModel
                // while _isNew stays false.
                if (domain != null)
                {
                    // The module ids are copied twice, into the model list and into the editable
                    // set, so toggling does not alter the service's object.
                    _domain = new DomainModel
                    {
                        Id = domain.Id,
                        Hostname = domain.Hostname,
                        DisplayName = domain.DisplayName,
                        IsActive = domain.IsActive,
                        DatabaseProvider = domain.DatabaseProvider,
                        ConnectionString = domain.ConnectionString ?? "",
                        ProductId = domain.ProductId,
                        PublicThemeId = domain.PublicThemeId,
                        EnabledModuleIds = domain.EnabledModuleIds.ToList()
                    };
                    _enabledModules = new HashSet<string>(domain.EnabledModuleIds);
                }
            }

            // Load products from auth server
            try
            {
                // A failure here leaves _products empty rather than stopping the rest of the load,
                // and a null body is also turned into an empty list.
                var client = HttpClientFactory.CreateClient("AuthServer");
                var products = await client.GetFromJsonAsync<ProductOption[]>("/api/products", _jsonOptions);
                _products = products?.ToList() ?? [];
            }
            catch
            {
                // ignore - products not critical
            }

            // Load themes
            await LoadThemesAsync();

            // Load available modules from registry
            RefreshModuleList();
        }
        finally
        {
            _loading = false;
        }
    }

    private string GetConnectionStringPlaceholder()
    {
        // Switches on the stored provider value, not the display name; any value outside the three
        // known ones falls back to a generic hint.
        return _domain.DatabaseProvider switch
        {
            "SQLite" => "Data Source=mydomain.db",
            "PostgreSQL" => "Host=localhost;Database=mydomain;Username=user;Password=pass",
            "SqlServer" => "Server=localhost;Database=mydomain;User Id=user;Password=pass",
            _ => "Connection string"
        };
    }

    /// <summary>
    /// Adding an id already present or removing one that is absent changes nothing, so repeated
    /// toggle events are harmless.
    /// </summary>
    private void ToggleModule(string moduleName, bool enabled)
    {
        if (enabled)
            _enabledModules.Add(moduleName);
        else
            _enabledModules.Remove(moduleName);
    }

    private async Task TestConnectionAsync()
    {
        // The old result is cleared first so the previous outcome is not shown while the new test
        // runs.
        _testingConnection = true;
        _connectionTestResult = null;

        try
        {
            // The service reports failure through the tuple, and thrown exceptions are handled
            // separately below; both paths set the result to false for the UI.
            var (success, errorMessage) = await DomainService.TestDatabaseConnectionAsync(_domain.ConnectionString, _domain.DatabaseProvider);
            _connectionTestResult = success;

            if (success)
            {
                NotificationService.Notify(NotificationSeverity.Success, "Success", "Database connection successful", duration: 3000);
            }
            else
            {
                NotificationService.Notify(NotificationSeverity.Error, "Failed", errorMessage ?? "Connection failed", duration: 3000);
            }
        }
        catch (Exception ex)
        {
            _connectionTestResult = false;
            NotificationService.Notify(NotificationSeverity.Error, "Error", ex.Message, duration: 3000);
        }
        finally
        {
            _testingConnection = false;
        }
    }
    /// <summary>
    /// Returns synchronously through Task.FromResult: the holder's token when it is non-empty,
    /// otherwise null, and it also tolerates a null holder.
    /// </summary>
    private Task<string?> GetAuthTokenAsync()
    {
        // Use the cached token from the circuit handler
        if (!string.IsNullOrEmpty(TokenHolder?.AccessToken))
        {
            return Task.FromResult<string?>(TokenHolder.AccessToken);
        }

        return Task.FromResult<string?>(null);
    }

    private async Task SaveDomainAsync()
    {
        Console.WriteLine("SAVE DOMAIN ASYNC ######################");
        Logger.LogInformation("SAVE DOMAIN ASYNC ######################");
        Logger.LogInformation("SaveDomainAsync called - IsNew: {IsNew}, Hostname: {Hostname}", _isNew, _domain.Hostname);

        // Validation stops before _saving is set, so a blank or whitespace hostname never shows
        // the saving state or reaches the server.
        if (string.IsNullOrWhiteSpace(_domain.Hostname))
        {
            NotificationService.Notify(NotificationSeverity.Warning, "Validation", "Hostname is required", duration: 3000);
            return;
        }

        _saving = true;
        // Copies the edited set into the model so the request carries the current toggles; the
        // set's order, not the original load order, decides the list order.
        _domain.EnabledModuleIds = _enabledModules.ToList();

        try
        {
            var http = HttpClientFactory.CreateClient("AuthServer");

            // Add current user identity headers for auth server logging
            await AddUserIdentityHeaders(http);

            // In create mode the URL has no id; in edit mode the raw DomainId is placed in the
            // path.
            var endpoint = _isNew ? "/api/domains" : $"/api/domains/{DomainId}";
            Logger.LogInformation("Sending request to: {Method} {Endpoint}", _isNew ? "POST" : "PUT", endpoint);

            HttpResponseMessage response;
            if (_isNew)
            {
                // The create and update bodies have the same fields; the camelCase anonymous
                // property names become the JSON names sent to the auth server.
                var request = new
                {
                    hostname = _domain.Hostname,
                    displayName = _domain.DisplayName,
                    isActive = _domain.IsActive,
                    databaseProvider = _domain.DatabaseProvider,
                    connectionString = _domain.ConnectionString,
                    productId = _domain.ProductId,
                    publicThemeId = _domain.PublicThemeId,
                    enabledModules = _domain.EnabledModuleIds
                };
                response = await http.PostAsJsonAsync("/api/domains", request);
            }
            else
            {
                var request = new
                {
                    hostname = _domain.Hostname,
                    displayName = _domain.DisplayName,
                    isActive = _domain.IsActive,
                    databaseProvider = _domain.DatabaseProvider,
                    connectionString = _domain.ConnectionString,
                    productId = _domain.ProductId,
                    publicThemeId = _domain.PublicThemeId,
                    enabledModules = _domain.EnabledModuleIds
                };
                response = await http.PutAsJsonAsync($"/api/domains/{DomainId}", request);
            }

            Logger.LogInformation("API response: {StatusCode}", response.StatusCode);

            // On success the local cache refresh, then the tenant invalidation, run before
            // navigating away. Failures inside InvalidateTenantCacheAsync are caught there, so
            // they do not turn a saved domain into an error.
            if (response.IsSuccessStatusCode)
            {
                // Refresh the domain cache
                await DomainService.RefreshCacheAsync();

                // Also invalidate the tenant site's cache so it picks up DB changes
                await InvalidateTenantCacheAsync(_domain.Hostname);

                NotificationService.Notify(NotificationSeverity.Success, "Saved",
                    _isNew ? "Domain created successfully" : "Domain updated successfully", duration: 3000);
                Navigation.NavigateTo("/admin/deployment/domains");
            }
            else
            {
                // The raw response body is shown as-is in the notification, next to the status
                // code.
                var errorContent = await response.Content.ReadAsStringAsync();
                NotificationService.Notify(NotificationSeverity.Error, "Error",
                    $"Failed to save domain: {response.StatusCode} - {errorContent}", duration: 3000);
            }
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Exception during SaveDomainAsync");
            NotificationService.Notify(NotificationSeverity.Error, "Error", ex.Message, duration: 3000);
        }
        finally
        {
            _saving = false;
        }
    }

    private async Task AddUserIdentityHeaders(HttpClient http)
    {
        // The user id comes from the standard name-identifier claim and falls back to the JWT
        // "sub" claim. The username comes from the standard name claim and falls back to
        // Identity.Name; each header is skipped when its value is empty.
        var authState = await AuthStateProvider.GetAuthenticationStateAsync();
        var userId = authState.User.FindFirst("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/nameidentifier")?.Value
                  ?? authState.User.FindFirst("sub")?.Value;
        var username = authState.User.FindFirst("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/name")?.Value
                    ?? authState.User.Identity?.Name;

        if (!string.IsNullOrEmpty(userId))
        {
            // These headers are set on the client's defaults, so they go with every later request
            // from this client. Removing first keeps a single value if the same client is prepared
            // again.
            http.DefaultRequestHeaders.Remove("X-User-Id");
            http.DefaultRequestHeaders.Add("X-User-Id", userId);
        }
        if (!string.IsNullOrEmpty(username))
        {
            http.DefaultRequestHeaders.Remove("X-Username");
            http.DefaultRequestHeaders.Add("X-Username", username);
        }
    }

    /// <summary>
    /// Does nothing for an empty hostname. It posts to the tenant's own invalidation endpoint,
    /// trying HTTPS and then HTTP, and returns at the first success status.
    /// </summary>
    private async Task InvalidateTenantCacheAsync(string hostname)
    {
        if (string.IsNullOrEmpty(hostname)) return;

        try
        {
            // This is an unnamed client with no base address, so absolute tenant URLs are built
            // from the hostname below.
            var client = HttpClientFactory.CreateClient();
            var internalKey = Configuration["Auth:InternalServiceKey"];

            // Try HTTPS then HTTP - tenant site might be accessible at either
            var urls = new[] { $"https://{hostname}", $"http://{hostname}" };
            // A non-success status logs a warning and moves on to the next scheme, just as a
            // connection error does. Any other exception type leaves the loop and reaches the
            // outer catch.
            foreach (var baseUrl in urls)
            {
                try
                {
                    var request = new HttpRequestMessage(HttpMethod.Post, $"{baseUrl}/api/cache/invalidate-domains");
                    // The key goes over plain HTTP only to a local tenant.
                    if (!string.IsNullOrEmpty(internalKey) && (baseUrl.StartsWith("https") || TestDataService.IsLocalTenant(hostname)))
                    {
                        // For example, the HTTPS attempt always carries a configured key, while
                        // the HTTP attempt carries it only when
                        // TestDataService.IsLocalTenant(hostname) holds.
                        request.Headers.Add("X-Internal-Key", internalKey);
                    }

                    var response = await client.SendAsync(request);
                    if (response.IsSuccessStatusCode)
                    {
                        Logger.LogInformation("Successfully invalidated cache for tenant {Hostname}", hostname);
                        return;
                    }
                    Logger.LogWarning("Cache invalidation returned {StatusCode} for {Hostname}", response.StatusCode, hostname);
                }
                catch (HttpRequestException)
                {
                    // Try next URL scheme
                }
            }
            // Reached only when neither scheme returned a success status.
            Logger.LogWarning("Could not reach tenant site {Hostname} to invalidate cache", hostname);
        }
        catch (Exception ex)
        {
            // Don't fail the save if cache invalidation fails
            Logger.LogWarning(ex, "Could not invalidate cache for tenant {Hostname}", hostname);
        }
    }

    /// <summary>
    /// Reads what the live tenant reports about its configuration and compares its connection
    /// string with the one in this form.
    /// </summary>
    private async Task VerifyTenantConfigAsync()
    {
        if (string.IsNullOrEmpty(_domain.Hostname)) return;

        _verifying = true;
        try
        {
            var client = HttpClientFactory.CreateClient();

            // Try HTTPS then HTTP
            var urls = new[] { $"https://{_domain.Hostname}", $"http://{_domain.Hostname}" };
            TenantConfigInfo? configInfo = null;

            foreach (var baseUrl in urls)
            {
                try
                {
                    // The first success status stops the loop. A non-success status or an
                    // HttpRequestException tries the next scheme, and a null JSON body leaves
                    // configInfo null, which is reported as unreachable.
                    var response = await client.GetAsync($"{baseUrl}/api/cache/domain-info");
                    if (response.IsSuccessStatusCode)
                    {
                        configInfo = await response.Content.ReadFromJsonAsync<TenantConfigInfo>(_jsonOptions);
                        break;
                    }
                }
                catch (HttpRequestException)
                {
                    // Try next URL scheme
                }
            }

            if (configInfo != null)
            {
                // DatabaseStatus may be absent, in which case the accessible line prints nothing
                // after the colon.
                var message = $"Domain ID: {configInfo.DomainId}\n" +
                              $"Hostname: {configInfo.Hostname}\n" +
                              $"Tenant Mode: {configInfo.IsTenantMode}\n" +
                              $"Has Domain: {configInfo.HasCurrentDomain}\n" +
                              $"Connection: {configInfo.ConnectionStringMasked}\n" +
                              $"Provider: {configInfo.DatabaseProvider}\n" +
                              $"DB Accessible: {configInfo.DatabaseStatus?.IsAccessible}";

                // Check if connection string matches
                var expectedConn = _domain.ConnectionString;
                // Example: expected "Host=db;Password=x" and masked "Host=db;Password=***". The
                // mask is stripped to "Host=db;Password=", which the expected string contains, so
                // the config counts as verified. Expected "Data Source=a.db" against "Data
                // Source=b.db" contains neither way and gives the mismatch warning.
                var actualMasked = configInfo.ConnectionStringMasked ?? "";

                // The tenant masks secrets as ***, so a match is the whole string, the string up
                // to the mask, or no connection string on either side.
                if ((!string.IsNullOrEmpty(expectedConn) && actualMasked.Contains(expectedConn)) || expectedConn.Contains(actualMasked.Replace("***", "")) ||
                    (string.IsNullOrEmpty(expectedConn) && actualMasked == "(empty)"))
                {
                    NotificationService.Notify(NotificationSeverity.Success, "Config Verified", message, duration: 3000);
                }
                else
                {
                    NotificationService.Notify(NotificationSeverity.Warning, "Config Mismatch",
                        $"Expected: {_domain.ConnectionString}\nActual: {configInfo.ConnectionStringMasked}\n\n{message}", duration: 3000);
                }
            }
            else
            {
                NotificationService.Notify(NotificationSeverity.Error, "Unreachable",
                    $"Could not reach {_domain.Hostname} to verify configuration", duration: 3000);
            }
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Error verifying tenant config");
            NotificationService.Notify(NotificationSeverity.Error, "Error", ex.Message, duration: 3000);
        }
        finally
        {
            _verifying = false;
        }
    }

    /// <summary>
    /// The selected value is not used; the method only forces a re-render after the product
    /// dropdown changes.
    /// </summary>
    private void OnProductChanged(object value)
    {
        StateHasChanged();
    }

    private void RefreshModuleList()
    {
        // Platform-admin-only modules are hidden, a null description becomes empty, and the list
        // is sorted by name.
        _availableModules = ModuleRegistry.Modules.Values
            .Where(m => !m.IsPlatformAdminOnly)
            .Select(m => new ModuleInfo { Name = m.Name, Description = m.Description ?? "" })
            .OrderBy(m => m.Name)
            .ToList();
    }

    /// <summary>
    /// Replaces the whole module set with the product's default-enabled modules; the model list
    /// changes only on the next save.
    /// </summary>
    private async Task ApplyProductModulesAsync()
    {
        if (string.IsNullOrEmpty(_domain.ProductId)) return;

        _applyingProduct = true;
        try
        {
            var client = HttpClientFactory.CreateClient("AuthServer");
            var product = await client.GetFromJsonAsync<ProductPackage>($"/api/products/{_domain.ProductId}", _jsonOptions);
            // A product with a null module array leaves the set untouched and shows a warning. An
            // empty array still clears the set and reports 0 applied modules.
            if (product?.Modules != null)
            {
                _enabledModules.Clear();
                // A ProductModule whose JSON omits EnabledByDefault counts as enabled, because the
                // property defaults to true.
                foreach (var mod in product.Modules.Where(m => m.EnabledByDefault))
                {
                    _enabledModules.Add(mod.ModuleId);
                }
                NotificationService.Notify(NotificationSeverity.Success, "Modules Applied",
                    $"Applied {_enabledModules.Count} modules from {product.Name}", duration: 3000);
            }
            else
            {
                NotificationService.Notify(NotificationSeverity.Warning, "No Modules",
                    "This product has no modules defined", duration: 3000);
            }
        }
        catch (Exception ex)
        {
            NotificationService.Notify(NotificationSeverity.Error, "Error", $"Failed to fetch product: {ex.Message}", duration: 3000);
        }
        finally
        {
            _applyingProduct = false;
        }
    }

    private async Task LoadThemesAsync()
    {
        _loadingThemes = true;
        _themeError = null;
        // Re-renders before the request so the loading state and a cleared error appear at once,
        // including when called from a handler.
        StateHasChanged();

        try
        {
            var http = HttpClientFactory.CreateClient("AuthServer");

            // Add current user identity headers for auth server logging
            await AddUserIdentityHeaders(http);

            // In edit mode the list is filtered by the escaped domain id. In create mode the
            // request has no filter.
            var endpoint = _isNew ? "/api/public-theme/list" : $"/api/public-theme/list?domainId={Uri.EscapeDataString(DomainId!)}";
            var response = await http.GetAsync(endpoint);
            if (response.IsSuccessStatusCode)
            {
                var themes = await response.Content.ReadFromJsonAsync<ThemeApiResponse[]>(_jsonOptions);
                // Missing brand and colour values get the fixed defaults here so the gallery
                // always has something to paint.
                _themeInfos = (themes ?? []).Select(t => new ThemeGallery.ThemeInfo
                {
                    Id = t.Id,
                    Name = t.Name,
                    BrandName = t.BrandName ?? "Brand",
                    PrimaryColor = t.PrimaryColor ?? "#0099DD",
                    AccentColor = t.AccentColor ?? "#00CC88",
                    BackgroundColor = t.BackgroundColor ?? "#FAFBFC",
                    TextColor = t.TextColor ?? "#1E293B",
                    HeaderBgColor = t.HeaderBgColor ?? "#FFFFFF",
                    FooterBgColor = t.FooterBgColor ?? "#0F172A",
                    IsTemplate = t.IsTemplate,
                    IsActive = t.IsActive,
                    DomainId = t.DomainId,
                    SourceTemplateId = t.SourceTemplateId
                }).ToList();
            }
            else
            {
                // On a failure status the previous _themeInfos stays in place and only the error
                // text is set.
                _themeError = $"Failed to load themes: {response.StatusCode}";
            }
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Error loading themes");
            _themeError = "Failed to load themes";
        }
        finally
        {
            _loadingThemes = false;
            StateHasChanged();
        }
    }

    private void HandleThemeSelected(string themeId)
    {
        _domain.PublicThemeId = themeId;
        StateHasChanged();
    }

    /// <summary>
    /// Asks the auth server to copy a template for DomainId, which is sent as-is and so is "new" or
    /// null in create mode. It then reloads the gallery and selects the copy.
    /// </summary>
    private async Task HandleCloneTheme(string templateId)
    {
        try
        {
            var http = HttpClientFactory.CreateClient("AuthServer");

            // Add current user identity headers for auth server logging
            await AddUserIdentityHeaders(http);

            var request = new { sourceId = templateId, domainId = DomainId, autoActivate = true };
            var response = await http.PostAsJsonAsync("/api/public-theme/clone", request);
            if (response.IsSuccessStatusCode)
            {
                var result = await response.Content.ReadFromJsonAsync<CloneResult>(_jsonOptions);
                NotificationService.Notify(NotificationSeverity.Success, "Theme Cloned", "Created custom theme: " + result?.Name, duration: 3000);
                // The list is reloaded before the selection is set. LoadThemesAsync does not touch
                // PublicThemeId, so the new id stays in place.
                await LoadThemesAsync();

                // Select the cloned theme
                if (result != null)
                {
                    _domain.PublicThemeId = result.Id;
                }
            }
            else
            {
                var error = await response.Content.ReadAsStringAsync();
                NotificationService.Notify(NotificationSeverity.Error, "Clone Failed", error, duration: 3000);
            }
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Error cloning theme");
            NotificationService.Notify(NotificationSeverity.Error, "Error", "Failed to clone theme", duration: 3000);
        }
    }

    private void HandleEditTheme(string themeId)
    {
        Navigation.NavigateTo($"/admin/themes/{themeId}");
    }

    private async Task HandleDeleteTheme(string themeId)
    {
        // Uses the browser's confirm dialog through JS interop, and a false answer ends the
        // handler before any request is sent.
        var confirm = await JS.InvokeAsync<bool>("confirm", "Are you sure you want to delete this custom theme?");
        if (!confirm) return;

        try
        {
            var http = HttpClientFactory.CreateClient("AuthServer");

            // Add current user identity headers for auth server logging
            await AddUserIdentityHeaders(http);

            var response = await http.DeleteAsync($"/api/public-theme/{Uri.EscapeDataString(themeId)}");
            if (response.IsSuccessStatusCode)
            {
                NotificationService.Notify(NotificationSeverity.Success, "Deleted", "Theme deleted successfully", duration: 3000);
                // Clears the selection if the deleted theme was the chosen one, before the reload,
                // so the form does not keep an id that no longer exists.
                if (_domain.PublicThemeId == themeId) _domain.PublicThemeId = null;
                await LoadThemesAsync();
            }
            else
            {
                var error = await response.Content.ReadAsStringAsync();
                NotificationService.Notify(NotificationSeverity.Error, "Delete Failed", error, duration: 3000);
            }
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Error deleting theme");
            NotificationService.Notify(NotificationSeverity.Error, "Error", "Failed to delete theme", duration: 3000);
        }
    }

    // Local types
    private class ThemeApiResponse
    {
        /// <summary>
        /// Only Id and Name default to empty strings; the nullable colour and brand fields get
        /// their defaults in LoadThemesAsync.
        /// </summary>
        public string Id { get; set; } = "";
        public string Name { get; set; } = "";
        public string? BrandName { get; set; }
        public string? PrimaryColor { get; set; }
        public string? AccentColor { get; set; }
        public string? BackgroundColor { get; set; }
        public string? TextColor { get; set; }
        public string? HeaderBgColor { get; set; }
        public string? FooterBgColor { get; set; }
        public bool IsTemplate { get; set; }
        public bool IsActive { get; set; }
        public string? DomainId { get; set; }
        public string? SourceTemplateId { get; set; }
    }

    private class CloneResult
    {
        public string Id { get; set; } = "";
        public string Name { get; set; } = "";
    }

    private class ProductPackage
    {
        public string Id { get; set; } = "";
        public string Name { get; set; } = "";
        /// <summary>
        /// Null and empty are handled differently by ApplyProductModulesAsync: null keeps the
        /// current modules, and empty clears them.
        /// </summary>
        public ProductModule[]? Modules { get; set; }
    }

    private class ProductModule
    {
        public string ModuleId { get; set; } = "";
        /// <summary>
        /// Defaults to true, so an entry without this field is treated as enabled by default.
        /// </summary>
        public bool EnabledByDefault { get; set; } = true;
    }

    private class DomainModel
    {
        public string Id { get; set; } = "";
        public string Hostname { get; set; } = "";
        public string DisplayName { get; set; } = "";
        public bool IsActive { get; set; } = true;
        /// <summary>
        /// A new domain starts active and on "SQLite", matching the first provider option and its
        /// placeholder.
        /// </summary>
        public string DatabaseProvider { get; set; } = "SQLite";
        public string ConnectionString { get; set; } = "";
        public string? ProductId { get; set; }
        public string? PublicThemeId { get; set; }
        public List<string> EnabledModuleIds { get; set; } = [];
    }

    private class DbProvider
    {
        public string Name { get; set; } = "";
        public string Value { get; set; } = "";
    }

    private class ProductOption
    {
        public string Id { get; set; } = "";
        public string Name { get; set; } = "";
    }

    private class ModuleInfo
    {
        public string Name { get; set; } = "";
        public string? Description { get; set; }
    }

    private class DbTestResult
    {
        public bool Success { get; set; }
        public string? Error { get; set; }
    }

    private class TenantConfigInfo
    {
        /// <summary>
        /// Filled from the tenant's domain-info response. Only some of these fields are shown in
        /// the verify message, and ConnectionStringMasked drives the match check.
        /// </summary>
        public string DomainId { get; set; } = "";
        public string Hostname { get; set; } = "";
        public bool IsTenantMode { get; set; }
        public bool IsPlatformAdminMode { get; set; }
        public bool IsMultiDomainMode { get; set; }
        public bool HasCurrentDomain { get; set; }
        public string? ConnectionStringMasked { get; set; }
        public string? DatabaseProvider { get; set; }
        public DatabaseStatusInfo? DatabaseStatus { get; set; }
    }

    private class DatabaseStatusInfo
    {
        public bool IsConfigured { get; set; }
        public bool IsAccessible { get; set; }
        public string? ErrorMessage { get; set; }
    }
}
