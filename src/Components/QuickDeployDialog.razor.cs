/*
 * A Blazor dialog gathers a hostname, an optional display name, module bundle choices and a test
 * data profile, then asks TestDataService to deploy them. BuildRenderTree builds the form by hand;
 * its inputs write straight back into the private fields through ValueChanged callbacks.
 * OnInitialized must seed _selectedBundles with every bundle id before the first render, because
 * rendering reads that dictionary by key. Deploy turns the fields into a QuickDeployRequest. It
 * closes the dialog with the service result on success, and otherwise leaves the dialog open and
 * shows a notification.
 */
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MelnoLia.Deployment.Admin.Models;
using MelnoLia.Deployment.Admin.Services;
using Radzen;
using Radzen.Blazor;

namespace MelnoLia.Deployment.Admin.Components;

public class QuickDeployDialog : ComponentBase
{
    [Inject] private ITestDataService TestDataService { get; set; } = default!;
    [Inject] private NotificationService NotificationService { get; set; } = default!;
    [Inject] private DialogService DialogService { get; set; } = default!;

    private string _hostname = "";
    private string _displayName = "";
    private string _selectedProfileId = "standard";
    /// <summary>
    /// Keyed by bundle Id, with true meaning checked; it must hold an entry for every bundle in
    /// ModuleBundles.All or the indexer in BuildRenderTree throws.
    /// </summary>
    private Dictionary<string, bool> _selectedBundles = new();
    /// <summary>
    /// True only while Deploy is running; the Deploy button shows its busy state from it.
    /// </summary>
    private bool _deploying;

    /// <summary>
    /// Written after the dialog's wrapper div on each render; its class names must match the ones
    /// set through AddAttribute.
    /// </summary>
    private const string DialogStyles = """
        <style>
            .quick-deploy-dialog {
                padding: 1rem;
            }

            .form-section {
                margin-bottom: 1.5rem;
            }

            .form-section h6 {
                margin-bottom: 0.75rem;
                font-weight: 600;
            }

            .form-group {
                margin-bottom: 1rem;
            }

            .bundle-toggles {
                display: flex;
                flex-direction: column;
                gap: 0.5rem;
            }

            .bundle-toggle {
                display: flex;
                align-items: center;
                gap: 0.5rem;
                padding: 0.5rem;
                border-radius: 6px;
                cursor: pointer;
            }

            .bundle-toggle:hover {
                background: var(--rz-base-100);
            }

            .bundle-toggle.required {
                opacity: 0.7;
                cursor: default;
            }

            .bundle-toggle .name {
                flex: 1;
            }

            .bundle-toggle .badge {
                font-size: 0.7rem;
                padding: 0.2rem 0.4rem;
                background: var(--rz-base-300);
                border-radius: 3px;
            }

            .dialog-buttons {
                display: flex;
                justify-content: flex-end;
                gap: 0.5rem;
                margin-top: 1.5rem;
                padding-top: 1rem;
                border-top: 1px solid var(--rz-base-200);
            }
        </style>
        """;

    /// <summary>
    /// Sequence numbers are fixed per source position so the diff can match frames; the loop reuses
    /// 39 to 53 on every pass.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "quick-deploy-dialog");

        // Domain details
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "form-section");
        builder.AddMarkupContent(4, "<h6>Domain Details</h6>");

        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "form-group");
        builder.OpenComponent<RadzenLabel>(7);
        builder.AddComponentParameter(8, "Text", "Hostname");
        builder.AddComponentParameter(9, "Component", "hostname");
        builder.CloseComponent();
        builder.OpenComponent<RadzenTextBox>(11);
        builder.AddComponentParameter(12, "Name", "hostname");
        builder.AddComponentParameter(13, "Placeholder", "e.g., shop1.example");
        builder.AddComponentParameter(14, "Style", "width: 100%;");
        builder.AddComponentParameter(15, "Value", _hostname);
        // Because the callback is created with this as receiver, this component re-renders after
        // the field is set, which refreshes the Deploy button's Disabled state.
        builder.AddComponentParameter(16, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _hostname = value));
        builder.AddComponentParameter(17, "ValueExpression", (Expression<Func<string>>)(() => _hostname));
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenElement(19, "div");
        builder.AddAttribute(20, "class", "form-group");
        builder.OpenComponent<RadzenLabel>(21);
        builder.AddComponentParameter(22, "Text", "Display Name");
        builder.AddComponentParameter(23, "Component", "displayname");
        builder.CloseComponent();
        builder.OpenComponent<RadzenTextBox>(25);
        builder.AddComponentParameter(26, "Name", "displayname");
        builder.AddComponentParameter(27, "Placeholder", "e.g., Demo Shop 1");
        builder.AddComponentParameter(28, "Style", "width: 100%;");
        builder.AddComponentParameter(29, "Value", _displayName);
        builder.AddComponentParameter(30, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _displayName = value));
        builder.AddComponentParameter(31, "ValueExpression", (Expression<Func<string>>)(() => _displayName));
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();

        // Module bundles
        builder.OpenElement(33, "div");
        builder.AddAttribute(34, "class", "form-section");
        builder.AddMarkupContent(35, "<h6>Module Bundles</h6>");
        builder.AddMarkupContent(36, "<p class=\"text-muted small\">Select features to enable</p>");
        builder.OpenElement(37, "div");
        builder.AddAttribute(38, "class", "bundle-toggles");
        foreach (var bundle in ModuleBundles.All)
        {
            builder.OpenElement(39, "label");
            // Required bundles get the extra "required" class, which dims the row and removes the
            // pointer cursor.
            builder.AddAttribute(40, "class", "bundle-toggle " + (bundle.IsRequired ? "required" : ""));
            builder.OpenComponent<RadzenCheckBox<bool>>(41);
            // Disabled boxes keep required bundles at the true value OnInitialized gave them.
            builder.AddComponentParameter(42, "Disabled", bundle.IsRequired);
            builder.AddComponentParameter(43, "Value", _selectedBundles[bundle.Id]);
            // Each foreach pass has its own bundle variable, so each checkbox updates only its own
            // key.
            builder.AddComponentParameter(44, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => _selectedBundles[bundle.Id] = value));
            builder.AddComponentParameter(45, "ValueExpression", (Expression<Func<bool>>)(() => _selectedBundles[bundle.Id]));
            builder.CloseComponent();
            builder.OpenComponent<RadzenIcon>(47);
            builder.AddComponentParameter(48, "Icon", bundle.Icon);
            builder.CloseComponent();
            builder.OpenElement(50, "span");
            builder.AddAttribute(51, "class", "name");
            builder.AddContent(52, bundle.Name);
            builder.CloseElement();
            if (bundle.IsRequired)
            {
                builder.AddMarkupContent(53, "<span class=\"badge\">Required</span>");
            }
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();

        // Test data profile
        builder.OpenElement(55, "div");
        builder.AddAttribute(56, "class", "form-section");
        builder.AddMarkupContent(57, "<h6>Test Data Profile</h6>");
        builder.OpenComponent<RadzenDropDown<string>>(58);
        // The list shows Name and binds Id, so the initial "standard" appears selected only if a
        // profile in TestDataProfiles.All has that Id.
        builder.AddComponentParameter(59, "Data", TestDataProfiles.All);
        builder.AddComponentParameter(60, "TextProperty", "Name");
        builder.AddComponentParameter(61, "ValueProperty", "Id");
        builder.AddComponentParameter(62, "Style", "width: 100%;");
        builder.AddComponentParameter(63, "Placeholder", "Select a profile");
        builder.AddComponentParameter(64, "Value", _selectedProfileId);
        builder.AddComponentParameter(65, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _selectedProfileId = value));
        builder.AddComponentParameter(66, "ValueExpression", (Expression<Func<string>>)(() => _selectedProfileId));
        builder.CloseComponent();
        builder.CloseElement();

        // Buttons
        builder.OpenElement(68, "div");
        builder.AddAttribute(69, "class", "dialog-buttons");
        builder.OpenComponent<RadzenButton>(70);
        builder.AddComponentParameter(71, "Text", "Cancel");
        builder.AddComponentParameter(72, "ButtonStyle", ButtonStyle.Light);
        // A null result lets the caller tell cancellation apart from a successful deploy, which
        // closes with the result object.
        builder.AddComponentParameter(73, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, () => DialogService.Close(null)));
        builder.CloseComponent();
        builder.OpenComponent<RadzenButton>(75);
        builder.AddComponentParameter(76, "Text", "Deploy");
        builder.AddComponentParameter(77, "Icon", "rocket_launch");
        builder.AddComponentParameter(78, "ButtonStyle", ButtonStyle.Primary);
        builder.AddComponentParameter(79, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, Deploy));
        builder.AddComponentParameter(80, "IsBusy", _deploying);
        // This only gates the button, so Deploy still checks the hostname itself.
        builder.AddComponentParameter(81, "Disabled", string.IsNullOrWhiteSpace(_hostname));
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();

        builder.AddMarkupContent(83, DialogStyles);
    }

    /// <summary>
    /// Runs once before the first render, which the dictionary lookups in BuildRenderTree depend
    /// on.
    /// </summary>
    protected override void OnInitialized()
    {
        // Initialize bundle selections - required bundles are always selected
        foreach (var bundle in ModuleBundles.All)
        {
            // For example, a required bundle starts true, "ecommerce" starts true even when not
            // required, and any other bundle starts false.
            _selectedBundles[bundle.Id] = bundle.IsRequired || bundle.Id == "ecommerce";
        }
    }

    /// <summary>
    /// Validates the input, sends the request, and then either closes the dialog with the result or
    /// reports the problem and keeps the dialog open for another try.
    /// </summary>
    private async Task Deploy()
    {
        if (string.IsNullOrWhiteSpace(_hostname))
        {
            NotificationService.Notify(NotificationSeverity.Warning, "Validation", "Hostname is required");
            return;
        }

        // Blazor re-renders when this async handler first yields at the await, so the button shows
        // as busy while the call runs.
        _deploying = true;

        try
        {
            // Only checked entries are sent; required bundles are always among them because their
            // boxes cannot be cleared.
            var selectedBundleIds = _selectedBundles
                .Where(b => b.Value)
                .Select(b => b.Key)
                .ToList();

            // Both names are trimmed, and a blank display name falls back to the hostname: "
            // shop1.example " with no display name sends "shop1.example" for both.
            var request = new QuickDeployRequest
            {
                Hostname = _hostname.Trim(),
                DisplayName = string.IsNullOrWhiteSpace(_displayName) ? _hostname.Trim() : _displayName.Trim(),
                BundleIds = selectedBundleIds,
                ProfileId = _selectedProfileId,
                ActivateImmediately = true
            };

            var result = await TestDataService.QuickDeployAsync(request);

            if (result.Success)
            {
                // Hands the service result back to whoever opened the dialog.
                DialogService.Close(result);
            }
            else
            {
                // Only failures the service reports come here; the dialog stays open with the
                // user's entries intact.
                NotificationService.Notify(NotificationSeverity.Error, "Deploy Failed", result.Error);
            }
        }
        catch (Exception ex)
        {
            // Exceptions are shown as notifications instead of propagating, and the dialog stays
            // open.
            NotificationService.Notify(NotificationSeverity.Error, "Error", ex.Message);
        }
        finally
        {
            // Clears the busy state on every path, so the button works again after a failure.
            _deploying = false;
        }
    }
}
