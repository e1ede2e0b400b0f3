/*
 * Backs a SuperAdmin page for managing one domain's test data. It loads the domain from the app's
 * own API using the caller's auth cookie, then reads the current seeding status from the test-data
 * service. The operator can pick module bundles to enable, choose a profile with optional-entity
 * toggles to seed, reset everything and reseed, or reset chosen entity types. Each action sets its
 * own busy flag, calls the service, reports the outcome as a notification and reloads the status
 * on success. The auth cookie and base URL are captured at initialization so that later calls made
 * without a live HttpContext can still authenticate.
 */
using System.Net.Http.Json;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Http;
using MelnoLia.Deployment.Admin.Models;
using MelnoLia.Deployment.Admin.Services;

namespace MelnoLia.Deployment.Admin.Pages;

[Authorize(Roles = "SuperAdmin")]
[Route("/admin/deployment/domains/{DomainId}/test-data")]
public partial class DomainTestData
{
    [Inject] private ITestDataService TestDataService { get; set; } = default!;
    [Inject] private Radzen.DialogService DialogService { get; set; } = default!;
    [Inject] private Radzen.NotificationService NotificationService { get; set; } = default!;
    [Inject] private NavigationManager Navigation { get; set; } = default!;
    [Inject] private IHttpContextAccessor HttpContextAccessor { get; set; } = default!;
    [Inject] private IHttpClientFactory HttpClientFactory { get; set; } = default!;

    [Parameter] public string DomainId { get; set; } = "";

    private bool _loading = true;
    private DomainDto? _domain;
    private SeedingStatus _status = new();

    // Bundle selection
    private HashSet<string> _selectedBundles = new() { "auth" }; // Auth is required
    private bool _applyingBundles;

    // Profile selection
    private TestDataProfile? _selectedProfile;
    private bool _includeOrders = true;
    private bool _includeReviews = true;
    private bool _includeTransactions;
    private bool _includeSessions;
    private bool _seeding;

    // Selective reset
    private Dictionary<ResetableEntityType, bool> _resetTypes = new();
    private bool _resetting;

    // Cached auth info
    private string? _cachedAuthCookie;
    private string? _cachedBaseUrl;

    // Simple DTO for fetching domain
    private class DomainDto
    {
        public string Id { get; set; } = "";
        public string Hostname { get; set; } = "";
        public string DisplayName { get; set; } = "";
        public bool IsActive { get; set; }
        public string DatabaseProvider { get; set; } = "";
        public List<string> EnabledModuleIds { get; set; } = new();
    }

    protected override async Task OnInitializedAsync()
    {
        // Initialize reset types
        foreach (var type in Enum.GetValues<ResetableEntityType>().Where(t => t != ResetableEntityType.All))
        {
            _resetTypes[type] = false;
        }

        // Runs before LoadDomainAsync, whose HTTP client falls back to these cached values.
        CacheAuthInfo();
        await LoadDomainAsync();
    }

    private void CacheAuthInfo()
    {
        var httpContext = HttpContextAccessor.HttpContext;
        if (httpContext != null)
        {
            if (httpContext.Request.Cookies.TryGetValue("MelnoLiaAuth", out var authCookie))
            {
                _cachedAuthCookie = authCookie;
            }
            // Scheme plus Host, which includes any port, gives an origin with no trailing slash,
            // so the request paths that start with "/" join onto it cleanly.
            _cachedBaseUrl = $"{httpContext.Request.Scheme}://{httpContext.Request.Host}";
        }
    }

    private HttpClient CreateAuthenticatedClient()
    {
        // With UseCookies off, the handler keeps no cookie container, so the Cookie header added
        // by hand below is sent as written.
        var handler = new HttpClientHandler { UseCookies = false };
        var client = new HttpClient(handler);

        var httpContext = HttpContextAccessor.HttpContext;
        // Base URL fallback order is the live request first, then the cached origin, then
        // NavigationManager.BaseUri with its trailing slash trimmed.
        var baseUrl = httpContext != null
            ? $"{httpContext.Request.Scheme}://{httpContext.Request.Host}"
            : _cachedBaseUrl ?? Navigation.BaseUri.TrimEnd('/');

        if (!string.IsNullOrEmpty(baseUrl))
        {
            client.BaseAddress = new Uri(baseUrl);
        }

        // The current request's cookie takes priority over the cached one; if neither exists, no
        // Cookie header is added at all.
        if (httpContext != null && httpContext.Request.Cookies.TryGetValue("MelnoLiaAuth", out var currentCookie))
        {
            client.DefaultRequestHeaders.Add("Cookie", $"MelnoLiaAuth={currentCookie}");
        }
        else if (!string.IsNullOrEmpty(_cachedAuthCookie))
        {
            client.DefaultRequestHeaders.Add("Cookie", $"MelnoLiaAuth={_cachedAuthCookie}");
        }

        return client;
    }

    private async Task LoadDomainAsync()
    {
        _loading = true;
        try
        {
            using var http = CreateAuthenticatedClient();
            // The relative path resolves against BaseAddress, and a null body leaves _domain null,
            // so the seeding status is never loaded.
            _domain = await http.GetFromJsonAsync<DomainDto>($"/api/domains/{DomainId}");

            if (_domain != null)
            {
                // Load current seeding status
                _status = await TestDataService.GetSeedingStatusAsync(DomainId);

                // Pre-populate bundles from enabled modules
                _selectedBundles = new HashSet<string>(_status.EnabledBundles);
                if (!_selectedBundles.Contains("auth"))
                    _selectedBundles.Add("auth");
            }
        }
        catch (Exception ex)
        {
            NotificationService.Notify(Radzen.NotificationSeverity.Error, "Error", ex.Message);
        }
        finally
        {
            _loading = false;
        }
    }

    /// <summary>
    /// Unknown ids and required bundles are ignored. Adding a bundle also adds the ids in its
    /// RequiredBundles, but only that one level. Removing a bundle does not remove bundles that
    /// depend on it, and does not remove the dependencies that were added with it.
    /// </summary>
    private void ToggleBundle(string bundleId)
    {
        var bundle = ModuleBundles.GetById(bundleId);
        if (bundle == null || bundle.IsRequired)
            return;

        if (_selectedBundles.Contains(bundleId))
        {
            _selectedBundles.Remove(bundleId);
        }
        else
        {
            _selectedBundles.Add(bundleId);
            // Add required dependencies
            foreach (var required in bundle.RequiredBundles)
            {
                _selectedBundles.Add(required);
            }
        }
    }

    /// <summary>
    /// This method has no catch block, so a service exception leaves the page, though finally still
    /// clears the busy flag.
    /// </summary>
    private async Task ApplyBundles()
    {
        _applyingBundles = true;
        try
        {
            var result = await TestDataService.ApplyModuleBundlesAsync(DomainId, _selectedBundles);

            if (result.Success)
            {
                NotificationService.Notify(
                    Radzen.NotificationSeverity.Success,
                    "Bundles Applied",
                    $"Enabled {result.EnabledModules.Count} modules");

                _status = await TestDataService.GetSeedingStatusAsync(DomainId);
            }
            else
            {
                NotificationService.Notify(
                    Radzen.NotificationSeverity.Error,
                    "Failed",
                    result.Error);
            }
        }
        finally
        {
            _applyingBundles = false;
        }
    }

    /// <summary>
    /// Builds a new profile that copies the selected one, except that Orders, Transactions, Reviews
    /// and Sessions take their Enabled value from the page toggles while keeping the profile's
    /// counts. Discounts, Inventory, Shipping and CoreEntities are passed through as the same
    /// references.
    /// </summary>
    private async Task SeedData()
    {
        if (_selectedProfile == null)
            return;

        _seeding = true;
        try
        {
            // Customize profile with toggle selections
            var customizedProfile = new TestDataProfile
            {
                Id = _selectedProfile.Id,
                Name = _selectedProfile.Name,
                Description = _selectedProfile.Description,
                Volume = _selectedProfile.Volume,
                CoreEntities = _selectedProfile.CoreEntities,
                OptionalEntities = new OptionalEntityOptions
                {
                    Orders = new EntityToggle { Enabled = _includeOrders, Count = _selectedProfile.OptionalEntities.Orders.Count },
                    Transactions = new EntityToggle { Enabled = _includeTransactions, Count = _selectedProfile.OptionalEntities.Transactions.Count },
                    Reviews = new EntityToggle { Enabled = _includeReviews, Count = _selectedProfile.OptionalEntities.Reviews.Count },
                    Sessions = new EntityToggle { Enabled = _includeSessions, Count = _selectedProfile.OptionalEntities.Sessions.Count },
                    Discounts = _selectedProfile.OptionalEntities.Discounts,
                    Inventory = _selectedProfile.OptionalEntities.Inventory,
                    Shipping = _selectedProfile.OptionalEntities.Shipping
                }
            };

            var result = await TestDataService.SeedTestDataAsync(DomainId, customizedProfile);

            if (result.Success)
            {
                // Sums the per-entity counts; for example, 50 products and 120 orders give a total
                // of 170.
                var total = result.EntitiesCreated.Values.Sum();
                NotificationService.Notify(
                    Radzen.NotificationSeverity.Success,
                    "Seeding Complete",
                    $"Created {total} entities in {result.Duration.TotalSeconds:F1}s");

                _status = await TestDataService.GetSeedingStatusAsync(DomainId);
            }
            else
            {
                NotificationService.Notify(
                    Radzen.NotificationSeverity.Error,
                    "Seeding Failed",
                    result.Error);
            }
        }
        finally
        {
            _seeding = false;
        }
    }

    /// <summary>
    /// Asks for confirmation, then wipes all data and, only if that succeeds, seeds through
    /// SeedData.
    /// </summary>
    private async Task ResetAndReseed()
    {
        if (_selectedProfile == null)
            return;

        var confirm = await DialogService.Confirm(
            "Reset all data and reseed with the selected profile?",
            "Reset & Reseed",
            new() { OkButtonText = "Yes, Reset & Reseed", CancelButtonText = "Cancel" });

        // Confirm returns bool?, so a dialog that is dismissed (null) counts as a cancel.
        if (confirm != true)
            return;

        _seeding = true;
        try
        {
            // ReseedAfterReset is false because SeedData does the reseeding afterward with the
            // operator's toggles applied.
            var request = new DataResetRequest
            {
                EntityTypes = new List<ResetableEntityType> { ResetableEntityType.All },
                ReseedAfterReset = false
            };

            var reset = await TestDataService.ResetDataAsync(DomainId, request);
            if (!reset.Success)
            {
                NotificationService.Notify(Radzen.NotificationSeverity.Error, "Reset Failed", reset.Error);
                // Returning inside try still runs finally, so the seeding flag is cleared.
                return;
            }
            // The reset request asks for no reseed, so seeding happens here with the operator's
            // toggles applied, once the reset has succeeded.
            await SeedData();
        }
        finally
        {
            _seeding = false;
        }
    }

    private async Task ResetSelected()
    {
        // Collects the checked types; if none are checked, the method does nothing and shows no
        // dialog.
        var selected = _resetTypes.Where(r => r.Value).Select(r => r.Key).ToList();
        if (!selected.Any())
            return;

        var confirm = await DialogService.Confirm(
            "Reset the following data types?\n\n" + string.Join(", ", selected.Select(s => s.GetDisplayName())),
            "Selective Reset",
            new() { OkButtonText = "Reset", CancelButtonText = "Cancel" });

        if (confirm != true)
            return;

        _resetting = true;
        try
        {
            var request = new DataResetRequest
            {
                EntityTypes = selected
            };

            // Unlike ResetAndReseed, this request leaves ReseedAfterReset at its default.
            var result = await TestDataService.ResetDataAsync(DomainId, request);

            if (result.Success)
            {
                NotificationService.Notify(
                    Radzen.NotificationSeverity.Success,
                    "Reset Complete",
                    $"Reset {selected.Count} entity types");

                _status = await TestDataService.GetSeedingStatusAsync(DomainId);

                // Clear selections
                foreach (var key in _resetTypes.Keys.ToList())
                    _resetTypes[key] = false;
            }
            else
            {
                NotificationService.Notify(
                    Radzen.NotificationSeverity.Error,
                    "Reset Failed",
                    result.Error);
            }
        }
        finally
        {
            _resetting = false;
        }
    }
}
