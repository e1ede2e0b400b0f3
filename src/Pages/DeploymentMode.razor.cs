/*
 * Loads the deployment mode from a local API and tracks which mode the user picks next. On
 * initialization it reads the mode and active product id, and only in Multi mode does it also
 * fetch the domain list to count it. SelectMode records a choice only when it differs from the
 * current mode, and GetModeCardClass marks the current mode's card.
 */
using Microsoft.AspNetCore.Components;
using Radzen;
using System.Net.Http.Json;

namespace MelnoLia.Deployment.Admin.Pages;

public partial class DeploymentMode
{
    [Inject] private NotificationService NotificationService { get; set; } = default!;
    [Inject] private NavigationManager Navigation { get; set; } = default!;
    [Inject] private IHttpClientFactory HttpClientFactory { get; set; } = default!;
    
    private bool _loading = true;
    private string _currentMode = "Single";
    private string? _pendingMode = null;
    private string? _activeProductId = null;
    private int _domainCount = 0;

    protected override async Task OnInitializedAsync()
    {
        await LoadConfigurationAsync();
    }

    private async Task LoadConfigurationAsync()
    {
        _loading = true;
        try
        {
            // The relative URLs below resolve against the base address configured for the
            // "LocalApi" named client.
            using var http = HttpClientFactory.CreateClient("LocalApi");
            
            // Get deployment mode
            var modeResponse = await http.GetFromJsonAsync<DeploymentModeResponse>("/api/deployment/mode");
            if (modeResponse != null)
            {
                // A null Mode falls back to "Single"; a null response leaves the previous values
                // in place.
                _currentMode = modeResponse.Mode ?? "Single";
                _activeProductId = modeResponse.ActiveProductId;
            }

            // If Multi mode, get domain count
            if (_currentMode == "Multi")
            {
                // A failed domain fetch is handled here, so the mode still shows, the count
                // becomes 0 and no error is shown.
                try
                {
                    var domains = await http.GetFromJsonAsync<DomainDto[]>("/api/domains");
                    _domainCount = domains?.Length ?? 0;
                }
                catch
                {
                    _domainCount = 0;
                }
            }
        }
        catch (Exception ex)
        {
            NotificationService.Notify(NotificationSeverity.Error, "Error", ex.Message, duration: 3000);
        }
        finally
        {
            // Runs even after a failure, so the loading state always clears.
            _loading = false;
        }
    }

    private void SelectMode(string mode)
    {
        if (mode != _currentMode)
        {
            // With current "Single", choosing "Multi" sets the pending mode to "Multi"; choosing
            // "Single" again clears it.
            _pendingMode = mode;
        }
        else
        {
            _pendingMode = null;
        }
    }

    private string GetModeCardClass(string mode)
    {
        // Yields "mode-card selected" for the current mode, otherwise "mode-card " with a trailing
        // space.
        return $"mode-card {(_currentMode == mode ? "selected" : "")}";
    }

    private class DeploymentModeResponse
    {
        public string? Mode { get; set; }
        public string? ActiveProductId { get; set; }
    }

    private class DomainDto
    {
        public string Id { get; set; } = "";
        public string Hostname { get; set; } = "";
    }
}
