/*
 * Code-behind for a Blazor page that views and edits the platform-wide configuration over the
 * "LocalApi" HTTP client. On start it builds the module list from ModuleRegistry, then loads the
 * current configuration, then loads the theme templates. Module toggles change only the in-memory
 * _config. Nothing is sent until SaveConfigurationAsync PUTs every field, refreshes the domain
 * service, copies the enabled module ids into the shared DomainContext and resynchronizes module
 * states. The _loading and _saving flags mark work in progress.
 */
using Microsoft.AspNetCore.Components;
using Radzen;
using System.Net.Http.Json;
using MelnoLia.AMS.Services;
using Microsoft.Extensions.Logging;

namespace MelnoLia.Deployment.Admin.Pages;

public partial class PlatformSettings : ComponentBase
{
    [Inject]
    private ILogger<PlatformSettings> Logger { get; set; } = default!;

    [Inject]
    private DomainContext DomainContext { get; set; } = default!;

    [Inject]
    private ModuleStateSynchronizationService ModuleSyncService { get; set; } = default!;

    [Inject]
    private IDomainService DomainService { get; set; } = default!;

    [Inject]
    private ModuleRegistry ModuleRegistry { get; set; } = default!;

    [Inject]
    private NotificationService NotificationService { get; set; } = default!;

    [Inject]
    private NavigationManager Navigation { get; set; } = default!;

    [Inject]
    private IHttpClientFactory HttpClientFactory { get; set; } = default!;

    /// <summary>
    /// Starts true so the page counts as loading before the first fetch in OnInitializedAsync has
    /// finished.
    /// </summary>
    private bool _loading = true;
    private bool _saving = false;
    /// <summary>
    /// Holds the defaults from PlatformConfigDto until a fetch succeeds. If the GET fails or
    /// returns null, these defaults are what a later save sends.
    /// </summary>
    private PlatformConfigDto _config = new();
    private List<ModuleInfo> _availableModules = new();
    private List<ThemeOption> _availableThemes = new();

    /// <summary>
    /// Shape read from the GET endpoint and edited in place by the page. Id is not copied into the
    /// update request.
    /// </summary>
    private class PlatformConfigDto
    {
        public string Id { get; set; } = "platform";
        public string Hostname { get; set; } = "";
        public string DisplayName { get; set; } = "Platform Admin";
        public string? PublicThemeId { get; set; }
        public string? AdminThemeId { get; set; }
        public string? BrandName { get; set; }
        public string? LogoUrl { get; set; }
        public List<string> EnabledModuleIds { get; set; } = new();
        public bool IsActive { get; set; } = true;
    }

    /// <summary>
    /// Body of the PUT. SaveConfigurationAsync fills every property from _config, so a property is
    /// null only when _config's value is.
    /// </summary>
    private class UpdatePlatformConfigRequest
    {
        public string? Hostname { get; set; }
        public string? DisplayName { get; set; }
        public string? BrandName { get; set; }
        public string? LogoUrl { get; set; }
        public string? PublicThemeId { get; set; }
        public string? AdminThemeId { get; set; }
        public List<string>? EnabledModuleIds { get; set; }
        public bool? IsActive { get; set; }
    }

    private class ModuleInfo
    {
        public string Name { get; set; } = "";
        public string Icon { get; set; } = "extension";
        public string? Description { get; set; }
        public bool IsPlatformAdminOnly { get; set; }
    }

    private class ThemeOption
    {
        public string Id { get; set; } = "";
        public string Name { get; set; } = "";
    }

    /// <summary>
    /// Sorts platform-admin-only modules first, then by name: for admin-only "Zeta" plus regular
    /// "Alpha" and "Beta", the order is Zeta, Alpha, Beta.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        // Load modules from the ModuleRegistry (modules are installed/available)
        _availableModules = ModuleRegistry.Modules.Values
            .Select(m => new ModuleInfo
            {
                Name = m.Name,
                Icon = m.Icon,
                Description = m.Description,
                IsPlatformAdminOnly = m.IsPlatformAdminOnly
            })
            .OrderBy(m => m.IsPlatformAdminOnly ? 0 : 1) // Platform-only first
            .ThenBy(m => m.Name)
            .ToList();
        // The two loads run one after another. LoadConfigurationAsync catches its own errors, so a
        // failed configuration load still lets the themes load.
        await LoadConfigurationAsync();
        await LoadThemesAsync();
    }

    private async Task LoadConfigurationAsync()
    {
        _loading = true;

        try
        {
            // A client is created per call and disposed when the method ends.
            using var http = HttpClientFactory.CreateClient("LocalApi");
            var config = await http.GetFromJsonAsync<PlatformConfigDto>("/api/platformconfiguration");

            // A null body leaves the previous _config in place rather than replacing it.
            if (config != null)
            {
                _config = config;
            }
        }
        catch (Exception ex)
        {
            // Shows the error for three seconds. _config keeps whatever it held before.
            NotificationService.Notify(new NotificationMessage
            {
                Severity = NotificationSeverity.Error,
                Summary = "Error Loading Configuration",
                Detail = ex.Message,
                Duration = 3000
            });
        }
        finally
        {
            _loading = false;
        }
    }

    private async Task LoadThemesAsync()
    {
        try
        {
            using var http = HttpClientFactory.CreateClient("LocalApi");
            var themes = await http.GetFromJsonAsync<ThemeOption[]>("/api/public-theme/templates");
            // Any exception, not only a missing endpoint, empties the list without notifying the
            // user, so theme choices simply disappear.
            if (themes != null)
            {
                _availableThemes = themes.ToList();
            }
        }
        catch
        {
            // Themes are optional - continue without them
            _availableThemes = new List<ThemeOption>();
        }
    }

    /// <summary>
    /// Enabling skips ids that are already present, so no duplicates are added. Disabling removes
    /// the first match and does nothing if the id is absent. From ["A"], enabling "A" changes
    /// nothing, enabling "B" gives ["A","B"], and disabling "A" then gives ["B"].
    /// </summary>
    private void ToggleModule(string moduleName, bool enabled)
    {
        if (enabled && !_config.EnabledModuleIds.Contains(moduleName))
        {
            _config.EnabledModuleIds.Add(moduleName);
        }
        else if (!enabled)
        {
            _config.EnabledModuleIds.Remove(moduleName);
        }
    }

    private async Task SaveConfigurationAsync()
    {
        Logger.LogInformation("SaveConfigurationAsync called - starting save");
        // Stays true across the PUT and all follow-up steps; the finally block resets it.
        _saving = true;

        try
        {
            using var http = HttpClientFactory.CreateClient("LocalApi");
            Logger.LogInformation("Sending PUT to /api/platformconfiguration with DisplayName={DisplayName}, EnabledModules={Modules}",
                _config.DisplayName, string.Join(",", _config.EnabledModuleIds));
            
            // Send all platform configuration fields
            var response = await http.PutAsJsonAsync("/api/platformconfiguration", new UpdatePlatformConfigRequest
            {
                Hostname = _config.Hostname,
                DisplayName = _config.DisplayName,
                BrandName = _config.BrandName,
                LogoUrl = _config.LogoUrl,
                PublicThemeId = _config.PublicThemeId,
                AdminThemeId = _config.AdminThemeId,
                EnabledModuleIds = _config.EnabledModuleIds,
                IsActive = _config.IsActive
            });
            
            Logger.LogInformation("Response status: {StatusCode}", response.StatusCode);

            // Only a success status triggers the cache refresh, the DomainContext update and the
            // module sync.
            if (response.IsSuccessStatusCode)
            {
                Logger.LogInformation("Save successful! Refreshing platform configuration cache...");
                
                // Refresh platform configuration to update DomainContext
                await DomainService.RefreshPlatformConfigurationAsync();
                
                // Also update DomainContext directly as a fallback
                DomainContext.EnabledModuleIds = _config.EnabledModuleIds.ToList();
                // The ToList on the line above gives DomainContext its own list, so later toggles
                // on this page don't change it until the next save. The flag marks the
                // configuration as loaded.
                DomainContext.IsPlatformConfigurationLoaded = true;
                
                Logger.LogInformation("Updated DomainContext.EnabledModuleIds with {Count} modules (config loaded: true)", 
                    DomainContext.EnabledModuleIds.Count);
                
                // Synchronize module states with configuration
                try
                {
                    // A sync failure is only logged. The success notification still follows
                    // because the PUT itself succeeded.
                    await ModuleSyncService.SynchronizeModuleStatesAsync();
                    Logger.LogInformation("Module states synchronized successfully");
                }
                catch (Exception syncEx)
                {
                    Logger.LogError(syncEx, "Failed to synchronize module states");
                }
                
                NotificationService.Notify(new NotificationMessage
                {
                    Severity = NotificationSeverity.Success,
                    Summary = "Saved",
                    Detail = "Platform settings updated successfully. Modules are now available in the navigation.",
                    Duration = 3000
                });
            }
            else
            {
                // The raw response body becomes the notification text shown to the user.
                var error = await response.Content.ReadAsStringAsync();
                Logger.LogWarning("Save failed: {Error}", error);
                NotificationService.Notify(new NotificationMessage
                {
                    Severity = NotificationSeverity.Error,
                    Summary = "Save Failed",
                    Detail = error,
                    Duration = 3000
                });
            }
        }
        catch (Exception ex)
        {
            // Also catches errors from RefreshPlatformConfigurationAsync, so a save that the
            // server accepted can still be reported as an error.
            Logger.LogError(ex, "Exception during save");
            NotificationService.Notify(new NotificationMessage
            {
                Severity = NotificationSeverity.Error,
                Summary = "Error",
                Detail = ex.Message,
                Duration = 3000
            });
        }
        finally
        {
            // Runs on every path, so the saving state is cleared even after an exception.
            _saving = false;
        }
    }
}
