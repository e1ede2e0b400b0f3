/*
 * Lists domains on a page restricted to the SuperAdmin role, and lets the user pause, resume or
 * delete each one through the "/api/domains" HTTP endpoints. The list is loaded once on
 * initialization into _domains, which the pause, resume and delete handlers then edit in place.
 * Each change is confirmed in a dialog first and updates the local list only after the server
 * reports success. After a successful change the page refreshes DomainService's cache and
 * re-renders.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Radzen;
using MelnoLia.AMS.Services;
using System.Net.Http.Json;
using System.Text.Json;

namespace MelnoLia.Deployment.Admin.Pages;

[Authorize(Roles = "SuperAdmin")]
public partial class Domains : ComponentBase
{
    [Inject] private DialogService DialogService { get; set; } = null!;
    [Inject] private NotificationService NotificationService { get; set; } = null!;
    [Inject] private NavigationManager Navigation { get; set; } = null!;
    [Inject] private IDomainService DomainService { get; set; } = null!;
    [Inject] private IHttpClientFactory HttpClientFactory { get; set; } = null!;

    /// <summary>
    /// Starts true so the first render shows the loading state before the fetch in
    /// OnInitializedAsync finishes.
    /// </summary>
    private bool _loading = true;
    private string? _error;
    private List<DomainDto> _domains = new();

    /// <summary>
    /// Case-insensitive matching lets JSON names that differ from DomainDto's properties only in
    /// letter case still bind.
    /// </summary>
    private static readonly JsonSerializerOptions _jsonOptions = new()
    {
        PropertyNameCaseInsensitive = true
    };

    private class DomainDto
    {
        public string Id { get; set; } = "";
        public string Hostname { get; set; } = "";
        public string DisplayName { get; set; } = "";
        public string DatabaseProvider { get; set; } = "";
        public List<string> EnabledModuleIds { get; set; } = new();
        public bool IsActive { get; set; }
        public string? ProductId { get; set; }
        public string? PublicThemeId { get; set; }
    }

    protected override async Task OnInitializedAsync()
    {
        await LoadDomainsAsync();
    }

    /// <summary>
    /// Returns the factory's client registered under the name "AuthServer". The relative
    /// "/api/domains" paths below depend on that registration to supply the base address.
    /// </summary>
    private HttpClient CreateAuthenticatedClient()
    {
        return HttpClientFactory.CreateClient("AuthServer");
    }

    private async Task LoadDomainsAsync()
    {
        _loading = true;
        // Clearing _error keeps a message from an earlier failed load from showing after a later
        // successful one.
        _error = null;

        try
        {
            using var http = CreateAuthenticatedClient();
            var domains = await http.GetFromJsonAsync<DomainDto[]>("/api/domains", _jsonOptions);
            // A JSON null body becomes an empty list, so _domains is never null.
            _domains = domains?.ToList() ?? new List<DomainDto>();
        }
        catch (Exception ex)
        {
            // On failure _domains keeps whatever it held before, and only _error changes.
            _error = ex.Message;
        }
        finally
        {
            _loading = false;
        }
    }

    /// <summary>
    /// An active domain gets "domain-card", and an inactive one gets "domain-card inactive".
    /// </summary>
    private string GetDomainCardClass(DomainDto domain)
    {
        var classes = "domain-card";
        if (!domain.IsActive) classes += " inactive";
        return classes;
    }

    private async Task ToggleActiveAsync(DomainDto domain)
    {
        var confirm = await DialogService.Confirm(
            $"{(domain.IsActive ? "Pause" : "Resume")} domain '{domain.Hostname}'? " +
            (domain.IsActive
                ? "It will become inaccessible until resumed."
                : "It will become accessible again."),
            domain.IsActive ? "Pause Domain" : "Resume Domain",
            new ConfirmOptions { OkButtonText = "Yes", CancelButtonText = "No" }
        );
        // Confirm returns a nullable bool, so both "No" and closing the dialog (null) cancel.
        if (confirm != true) return;

        try
        {
            using var http = CreateAuthenticatedClient();
            // For an active domain the request body is {"isActive": false}, and only that field is
            // sent.
            var response = await http.PutAsJsonAsync(
                $"/api/domains/{domain.Id}",
                new { isActive = !domain.IsActive }
            );

            if (response.IsSuccessStatusCode)
            {
                // The flag flips only after the server accepts the change. The notification then
                // reads the new value, so a resumed domain shows "Domain resumed".
                domain.IsActive = !domain.IsActive;
                NotificationService.Notify(NotificationSeverity.Success,
                    domain.IsActive ? "Domain resumed" : "Domain paused",
                    domain.Hostname, 3000);
                // If this refresh throws, the catch below shows an "Error" notification even
                // though the server update already succeeded.
                await DomainService.RefreshCacheAsync();
                StateHasChanged();
            }
            else
            {
                var error = await response.Content.ReadAsStringAsync();
                NotificationService.Notify(NotificationSeverity.Error, "Failed to update domain", error, 3000);
            }
        }
        catch (Exception ex)
        {
            // Unlike the other notifications, this one passes no duration argument.
            NotificationService.Notify(NotificationSeverity.Error, "Error", ex.Message);
        }
    }

    private async Task DeleteDomainAsync(DomainDto domain)
    {
        var confirm = await DialogService.Confirm(
            $"Delete domain '{domain.Hostname}'?\n\n" +
            "WARNING: This will permanently delete the domain configuration. " +
            "The tenant database will become orphaned and must be manually cleaned up.\n\n" +
            "This action cannot be undone.",
            "Delete Domain",
            new ConfirmOptions { OkButtonText = "Delete", CancelButtonText = "Cancel" }
        );
        if (confirm != true) return;

        try
        {
            using var http = CreateAuthenticatedClient();
            var response = await http.DeleteAsync($"/api/domains/{domain.Id}");

            if (response.IsSuccessStatusCode)
            {
                // The domain passed in is the instance held in _domains, so removing it by
                // reference drops the card without reloading the list.
                _domains.Remove(domain);
                NotificationService.Notify(NotificationSeverity.Success,
                    "Domain deleted",
                    $"{domain.Hostname} has been deleted", 3000);
                await DomainService.RefreshCacheAsync();
                StateHasChanged();
            }
            else
            {
                var error = await response.Content.ReadAsStringAsync();
                NotificationService.Notify(NotificationSeverity.Error, "Delete failed", error, 3000);
            }
        }
        catch (Exception ex)
        {
            NotificationService.Notify(NotificationSeverity.Error, "Error", ex.Message);
        }
    }
}
