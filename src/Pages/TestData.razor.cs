/*
 * Lists domains from the app's own /api/domains endpoint and lets the user quick-deploy, seed or
 * reset test data for each domain. On init it caches the request's auth cookie and base URL while
 * an HttpContext exists; every HTTP call then builds a fresh client that forwards that cookie as a
 * header. Loading fills _domains first and then fetches one seeding status per domain into
 * _seedingStatuses. Seed and reset refresh only the affected domain's status, while quick deploy
 * reloads everything.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Http;
using Radzen;
using Radzen.Blazor;
using System.Net.Http.Json;
using MelnoLia.Deployment.Admin.Components;
using MelnoLia.Deployment.Admin.Models;
using MelnoLia.Deployment.Admin.Services;

namespace MelnoLia.Deployment.Admin.Pages;

/// <summary>
/// Test Data management page for domains
/// </summary>
public partial class TestData : ComponentBase
{
    /// <summary>
    /// Service for seeding and resetting test data
    /// </summary>
    [Inject] private ITestDataService TestDataService { get; set; } = default!;

    /// <summary>
    /// Dialog service for modal interactions
    /// </summary>
    [Inject] private DialogService DialogService { get; set; } = default!;

    /// <summary>
    /// Notification service for user alerts
    /// </summary>
    [Inject] private NotificationService NotificationService { get; set; } = default!;

    /// <summary>
    /// Navigation manager for routing
    /// </summary>
    [Inject] private NavigationManager Navigation { get; set; } = default!;

    /// <summary>
    /// HTTP context accessor for auth cookies
    /// </summary>
    [Inject] private IHttpContextAccessor HttpContextAccessor { get; set; } = default!;

    /// <summary>
    /// HTTP client factory
    /// </summary>
    [Inject] private IHttpClientFactory HttpClientFactory { get; set; } = default!;

    /// <summary>
    /// Starts true so the first render shows the loading state; LoadDomainsAsync sets it again and
    /// clears it in its finally block.
    /// </summary>
    private bool _loading = true;
    private string? _error;
    private List<DomainDto> _domains = new();
    /// <summary>
    /// Keyed by domain Id; entries are overwritten on each load but never removed here.
    /// </summary>
    private Dictionary<string, SeedingStatus> _seedingStatuses = new();
    /// <summary>
    /// Fallbacks used by CreateAuthenticatedClient when HttpContext is null at call time.
    /// </summary>
    private string? _cachedAuthCookie;
    private string? _cachedBaseUrl;

    /// <summary>
    /// Case-insensitive so camelCase JSON names bind to DomainDto's Pascal-case properties.
    /// </summary>
    private static readonly System.Text.Json.JsonSerializerOptions _jsonOptions = new()
    {
        PropertyNameCaseInsensitive = true
    };

    /// <inheritdoc/>
    protected override async Task OnInitializedAsync()
    {
        // Cache auth info for all subsequent calls
        CacheAuthInfo();
        // Runs after CacheAuthInfo so the first client can already fall back on the cached values.
        await LoadDomainsAsync();
    }

    /// <summary>
    /// With no HttpContext, nothing is cached and both fields stay null.
    /// </summary>
    private void CacheAuthInfo()
    {
        var context = HttpContextAccessor.HttpContext;
        if (context != null)
        {
            if (context.Request.Cookies.TryGetValue("MelnoLiaAuth", out var authCookie))
            {
                _cachedAuthCookie = authCookie;
            }
            // Built from the request scheme and host, where the host includes any port.
            _cachedBaseUrl = $"{context.Request.Scheme}://{context.Request.Host}";
        }
    }

    /// <summary>
    /// Returns a new client on each call, which the caller owns and disposes, as LoadDomainsAsync
    /// does with using.
    /// </summary>
    private HttpClient CreateAuthenticatedClient()
    {
        // Create our own client with UseCookies=false; the auth cookie is forwarded via header
        var handler = new HttpClientHandler
        {
            UseCookies = false
        };
        var http = new HttpClient(handler);

        // Set base URL
        var context = HttpContextAccessor.HttpContext;
        // Prefers the live request, then the cached URL, then the navigation base URI with its
        // trailing slash trimmed to match the other two forms.
        var baseUrl = context != null
            ? $"{context.Request.Scheme}://{context.Request.Host}"
            : _cachedBaseUrl ?? Navigation.BaseUri.TrimEnd('/');
        // If every source is empty, BaseAddress stays unset and the relative request in
        // LoadDomainsAsync throws, which ends up in _error.
        if (!string.IsNullOrEmpty(baseUrl))
        {
            http.BaseAddress = new Uri(baseUrl);
        }

        // Forward auth cookie via header
        string? authCookie = null;
        // The live cookie wins over the cached one; comparing with true treats a null context as
        // no cookie.
        if (context?.Request.Cookies.TryGetValue("MelnoLiaAuth", out authCookie) == true)
        {
            // Sent as a raw header because UseCookies is false, so the handler keeps no cookie
            // container.
            http.DefaultRequestHeaders.Add("Cookie", $"MelnoLiaAuth={authCookie}");
        }
        else if (!string.IsNullOrEmpty(_cachedAuthCookie))
        {
            http.DefaultRequestHeaders.Add("Cookie", $"MelnoLiaAuth={_cachedAuthCookie}");
        }

        return http;
    }

    private async Task LoadDomainsAsync()
    {
        _loading = true;
        _error = null;

        try
        {
            using var http = CreateAuthenticatedClient();
            // A null JSON body yields an empty list rather than null.
            _domains = await http.GetFromJsonAsync<DomainDto[]>("/api/domains", _jsonOptions) is { } domains 
                ? domains.ToList() 
                : new List<DomainDto>();
            
            // Load seeding statuses for each domain
            foreach (var domain in _domains)
            {
                // Statuses are awaited one at a time; a failure stops the loop and sets _error,
                // while _domains keeps the list already assigned.
                _seedingStatuses[domain.Id] = await TestDataService.GetSeedingStatusAsync(domain.Id);
            }
        }
        catch (Exception ex)
        {
            _error = ex.Message;
        }
        finally
        {
            _loading = false;
        }
    }

    private SeedingStatus GetSeedingStatus(string domainId)
    {
        // An unknown id gets a default status holding only the id, and it is not stored in the
        // dictionary.
        return _seedingStatuses.TryGetValue(domainId, out var status) ? status : new SeedingStatus { DomainId = domainId };
    }

    private async Task ShowQuickDeployDialog()
    {
        var result = await DialogService.OpenAsync<QuickDeployDialog>("Quick Deploy",
            new Dictionary<string, object>(),
            new DialogOptions { Width = "600px", Height = "auto" });

        // A closed dialog or any other result type skips the notification and the reload.
        if (result is QuickDeployResult deployResult && deployResult.Success)
        {
            NotificationService.Notify(NotificationSeverity.Success, "Deployment Complete", 
                $"Domain {deployResult.Hostname} created and seeded");
            await LoadDomainsAsync();
        }
    }

    private async Task ShowResetDialog(DomainDto domain)
    {
        var confirmed = await DialogService.Confirm(
            $"Reset test data for '{domain.DisplayName}'?\n\nThis will remove all seeded data from this domain.",
            "Reset Test Data",
            new ConfirmOptions { OkButtonText = "Reset", CancelButtonText = "Cancel" });

        // Confirm yields a nullable bool, so a dismissed dialog (null) counts as cancel.
        if (confirmed != true) return;

        // Asks for a reset of every entity type in a single request.
        var resetRequest = new DataResetRequest
        {
            EntityTypes = new List<ResetableEntityType> { ResetableEntityType.All }
        };
        var result = await TestDataService.ResetDataAsync(domain.Id, resetRequest);

        if (result.Success)
        {
            NotificationService.Notify(NotificationSeverity.Success, "Reset Complete",
                $"Test data reset for {domain.DisplayName}");
            // Refreshes only this domain's status, then re-renders to show it.
            _seedingStatuses[domain.Id] = await TestDataService.GetSeedingStatusAsync(domain.Id);
            StateHasChanged();
        }
        else
        {
            NotificationService.Notify(NotificationSeverity.Error, "Reset Failed", result.Error);
        }
    }

    private async Task SeedWithDefaultProfile(DomainDto domain)
    {
        var profile = TestDataProfiles.Standard;
        NotificationService.Notify(NotificationSeverity.Info, "Seeding Started",
            $"Seeding {domain.DisplayName} with {profile.Name} profile...");

        var result = await TestDataService.SeedTestDataAsync(domain.Id, profile);

        if (result.Success)
        {
            NotificationService.Notify(NotificationSeverity.Success, "Seeding Complete",
                $"Created {result.EntitiesCreated.Values.Sum()} entities");
            _seedingStatuses[domain.Id] = await TestDataService.GetSeedingStatusAsync(domain.Id);
            StateHasChanged();
        }
        else
        {
            NotificationService.Notify(NotificationSeverity.Error, "Seeding Failed", result.Error);
        }
    }

    /// <summary>
    /// Shape of each /api/domains item; the empty-string defaults keep properties non-null when a
    /// field is absent.
    /// </summary>
    private class DomainDto
    {
        public string Id { get; set; } = "";
        public string Hostname { get; set; } = "";
        public string DisplayName { get; set; } = "";
        public bool IsActive { get; set; }
        public string DatabaseProvider { get; set; } = "";
        public List<string> EnabledModuleIds { get; set; } = new();
    }
}
