/*
 * Admin page, open only to the SuperAdmin role, that lists product packages from the local API and
 * installs one after the user confirms. On init, LoadProductsAsync fetches the active product id
 * and the product list, then builds the sorted category list. GetFilteredProducts rebuilds the
 * visible list from _products, _selectedCategory and _searchQuery on each call, so changing a
 * field and re-rendering is enough to refilter. Search input triggers a re-render only after 300
 * ms without typing. A successful install marks that product as current without reloading the
 * list.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Radzen;
using MelnoLia.ModuleRepository.Models;
using System.Net;
using System.Net.Http.Json;
using System.Timers;

namespace MelnoLia.Deployment.Admin.Pages;

[Authorize(Roles = "SuperAdmin")]
public partial class Products : ComponentBase, IDisposable
{
    [Inject] private DialogService DialogService { get; set; } = null!;
    [Inject] private NotificationService NotificationService { get; set; } = null!;
    [Inject] private NavigationManager Navigation { get; set; } = null!;
    [Inject] private IHttpClientFactory HttpClientFactory { get; set; } = null!;
    private bool _loading = true;
    private string? _error = null;
    private string _searchQuery = "";
    /// <summary>
    /// "all" means no category filter; GetFilteredProducts also treats an empty value that way.
    /// </summary>
    private string _selectedCategory = "all";
    /// <summary>
    /// Set from the deployment mode response and again after a successful install; null when no
    /// product is active.
    /// </summary>
    private string? _currentProductId = null;

    private List<ProductPackage> _products = new();
    private List<string> _categories = new();
    private System.Timers.Timer? _searchDebounce;

    private class DeploymentModeResponse
    {
        public string? Mode { get; set; }
        public string? ActiveProductId { get; set; }
    }

    private class ProductApplyResult
    {
        public bool Success { get; set; }
        public string? Error { get; set; }
        public bool RequiresRestart { get; set; }
    }

    protected override async Task OnInitializedAsync()
    {
        await LoadProductsAsync();
    }

    /// <summary>
    /// Both requests share one client; if either throws, its message goes to _error and the fields
    /// not yet assigned keep their previous values. _loading is cleared in every case.
    /// </summary>
    private async Task LoadProductsAsync()
    {
        _loading = true;
        _error = null;

        try
        {
            using var http = HttpClientFactory.CreateClient("LocalApi");
            var deploymentMode = await http.GetFromJsonAsync<DeploymentModeResponse>("/api/deployment/mode");
            _currentProductId = deploymentMode?.ActiveProductId;

            var products = await http.GetFromJsonAsync<ProductPackage[]>("/api/products");
            _products = products?.ToList() ?? new();
            // Empty and null categories are dropped and duplicates removed before sorting, so
            // Tools, Data, Tools, "" becomes Data, Tools.
            _categories = _products
                .Select(p => p.Category)
                .Where(c => !string.IsNullOrEmpty(c))
                .Distinct()
                .OrderBy(c => c)
                .ToList()!;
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

    private void OnSearchInput(ChangeEventArgs e)
    {
        _searchQuery = e.Value?.ToString() ?? "";

        // Replacing the timer on each keystroke restarts the 300 ms window, so typing "abc"
        // quickly renders once, 300 ms after "c"; _searchQuery itself updates at once.
        _searchDebounce?.Stop();
        _searchDebounce?.Dispose();
        _searchDebounce = new System.Timers.Timer(300);
        _searchDebounce.Elapsed += (s, args) =>
        {
            // Elapsed runs off the render thread, so the render goes through InvokeAsync; stopping
            // keeps the auto-resetting timer from firing again.
            _searchDebounce?.Stop();
            InvokeAsync(StateHasChanged);
        };
        _searchDebounce.Start();
    }

    private void OnCategoryChange()
    {
        StateHasChanged();
    }

    private IEnumerable<ProductPackage> GetFilteredProducts()
    {
        var filtered = _products.AsEnumerable();

        if (_selectedCategory != "all" && !string.IsNullOrEmpty(_selectedCategory))
        {
            filtered = filtered.Where(p => p.Category == _selectedCategory);
        }

        // Matching is a case-insensitive substring test on name, description or any tag; a null
        // description or tag list counts as no match, and a query of "Log" matches the tag
        // "logging".
        if (!string.IsNullOrWhiteSpace(_searchQuery))
        {
            var query = _searchQuery.ToLower();
            filtered = filtered.Where(p =>
                p.Name.ToLower().Contains(query) ||
                (p.Description?.ToLower().Contains(query) ?? false) ||
                (p.Tags?.Any(t => t.ToLower().Contains(query)) ?? false));
        }

        return filtered.OrderBy(p => p.Name);
    }

    private async Task InstallProductAsync(ProductPackage product)
    {
        var confirmed = await DialogService.Confirm(
            builder => builder.AddMarkupContent(0, $"Install <strong>{WebUtility.HtmlEncode(product.Name)}</strong> v{WebUtility.HtmlEncode($"{product.Version}")}?<br/><br/>" +
            $"This will install {product.Modules.Length} modules and may require a restart."),
            "Install Product",
            new ConfirmOptions { OkButtonText = "Install", CancelButtonText = "Cancel" });

        // Closing the dialog without choosing gives null, which is treated as cancel.
        if (confirmed != true) return;

        try
        {
            using var http = HttpClientFactory.CreateClient("LocalApi");
            // A failure status code does not throw here; the body is still read as a
            // ProductApplyResult, and a body that is not valid JSON throws into the catch.
            var response = await http.PostAsJsonAsync($"/api/products/{product.Id}/apply", new { });
            var result = await response.Content.ReadFromJsonAsync<ProductApplyResult>();

            if (result?.Success == true)
            {
                NotificationService.Notify(NotificationSeverity.Success, "Product Installed",
                    result.RequiresRestart
                        ? "Product installed successfully. Please restart the application."
                        : "Product installed successfully.");
                _currentProductId = product.Id;
                StateHasChanged();
            }
            else
            {
                NotificationService.Notify(NotificationSeverity.Error, "Installation Failed", result?.Error ?? "Unknown error");
            }
        }
        catch (Exception ex)
        {
            NotificationService.Notify(NotificationSeverity.Error, "Error", ex.Message);
        }
    }

    /// <summary>
    /// Only the current timer needs disposing, because each earlier one was disposed when it was
    /// replaced.
    /// </summary>
    public void Dispose()
    {
        _searchDebounce?.Dispose();
    }
}
