/*
 * Renders an admin page for one product package, fetched by ID from a local API, and lets a user
 * in the SuperAdmin role install it. On initialization, LoadProductAsync fills the private state
 * fields: deployment mode, installed flag, product and error. BuildRenderTree then reads those
 * fields to choose between a spinner, an error alert or the product layout. The product layout is
 * built by static render helpers, and each card is wrapped in a sequence region by AddCard. The
 * Install button runs InstallProductAsync, which asks for confirmation, posts to the apply
 * endpoint with a bearer token, reports the outcome in a notification and updates the installed
 * flag. In "Multi" deployment mode an extra card links to domain setup.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MelnoLia.Auth.Core.Services;
using System.Linq;
using System.Net;
using System.Net.Http.Json;
using Radzen;
using Radzen.Blazor;

namespace MelnoLia.Deployment.Admin.Pages
{
    /// <summary>
    /// Only users in the SuperAdmin role reach the page, and the {ProductId} route segment binds to
    /// the ProductId parameter.
    /// </summary>
    [Authorize(Roles = "SuperAdmin")]
    [Route("/admin/deployment/products/{ProductId}")]
    [ProductDetails.InteractiveServerRenderMode]
    public class ProductDetails : ComponentBase
    {
        /// <summary>
        /// Both the header back button and the error alert's "Go Back" button navigate here.
        /// </summary>
        private const string ProductsUrl = "/admin/deployment/products";

        /// <summary>
        /// Emitted as raw markup after the page div on every render; the render helpers below refer
        /// to these class names.
        /// </summary>
        private const string PageStyles = @"<style>
    .product-details-page {
        max-width: 1200px;
        margin: 0 auto;
    }

    .product-icon-large {
        width: 80px;
        height: 80px;
        border-radius: 12px;
        object-fit: cover;
    }

    .product-icon-placeholder-large {
        width: 80px;
        height: 80px;
        border-radius: 12px;
        background: var(--rz-base-200);
        display: flex;
        align-items: center;
        justify-content: center;
        font-size: 2.5rem;
        color: var(--rz-text-secondary-color);
    }

    .modules-grid {
        display: flex;
        flex-direction: column;
        gap: 0.5rem;
    }

    .module-item {
        padding: 0.75rem;
        background: var(--rz-base-100);
        border-radius: 8px;
    }

    .screenshots-grid {
        display: grid;
        grid-template-columns: repeat(auto-fill, minmax(200px, 1fr));
        gap: 1rem;
    }

    .screenshot-img {
        width: 100%;
        border-radius: 8px;
        cursor: pointer;
        transition: transform 0.2s;
    }

    .screenshot-img:hover {
        transform: scale(1.02);
    }

    .info-list {
        display: flex;
        flex-direction: column;
        gap: 0.5rem;
    }

    .info-item {
        display: flex;
        justify-content: space-between;
        padding: 0.25rem 0;
    }

    .info-label {
        color: var(--rz-text-secondary-color);
    }

    .info-value {
        font-weight: 500;
    }

    .link-external {
        display: flex;
        align-items: center;
        gap: 0.25rem;
        color: var(--rz-primary);
        text-decoration: none;
    }

    .link-external:hover {
        text-decoration: underline;
    }

    .theme-preview {
        display: flex;
        gap: 0.5rem;
    }

    .color-swatch {
        flex: 1;
        padding: 0.5rem;
        border-radius: 6px;
        color: white;
        text-align: center;
        font-size: 0.85rem;
        text-shadow: 0 1px 2px rgba(0,0,0,0.3);
    }
</style>";

        /// <summary>
        /// Inserted unchanged into both API paths and compared with the active product ID to decide
        /// whether this product counts as installed.
        /// </summary>
        [Parameter] public string? ProductId { get; set; }

        /// <summary>
        /// Used only by InstallProductAsync to get a bearer token for the apply request.
        /// </summary>
        [Inject] private ISilverAuthenticationStateProvider AuthStateProvider { get; set; } = default!;
        [Inject] private DialogService DialogService { get; set; } = default!;
        [Inject] private NotificationService NotificationService { get; set; } = default!;
        [Inject] private NavigationManager Navigation { get; set; } = default!;
        /// <summary>
        /// Each async method creates its own "LocalApi" client and disposes it when that method
        /// ends.
        /// </summary>
        [Inject] private IHttpClientFactory HttpClientFactory { get; set; } = default!;

        /// <summary>
        /// Starts true, so the first render, which happens before loading completes, shows the
        /// spinner.
        /// </summary>
        private bool _loading = true;
        /// <summary>
        /// Drives the Install button's IsBusy state while the apply request is in flight.
        /// </summary>
        private bool _installing;
        /// <summary>
        /// When non-null, the page shows the error alert instead of the product; it holds an
        /// exception message or "Product not found".
        /// </summary>
        private string? _error;
        private ProductPackage? _product;
        /// <summary>
        /// Compared case-sensitively with "Multi" to decide whether the Apply to Domain card
        /// appears; any other value behaves like the default.
        /// </summary>
        private string _deploymentMode = "Single";
        /// <summary>
        /// Chooses between the disabled "Installed" button and the clickable "Install" button; set
        /// on load and again after a successful install.
        /// </summary>
        private bool _isInstalled;

        /// <summary>
        /// Loading takes precedence over an error, and an error over the product. If none of the
        /// three applies, only the empty page div and the styles are emitted.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            // Until a product is loaded the browser title falls back to "Product Details".
            builder.AddAttribute(1, "ChildContent", new RenderFragment(title => title.AddContent(0, _product?.Name ?? "Product Details")));
            builder.CloseComponent();

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "product-details-page");

            if (_loading)
            {
                builder.OpenElement(4, "div");
                builder.AddAttribute(5, "class", "d-flex justify-content-center p-5");
                builder.OpenComponent<RadzenProgressBarCircular>(6);
                builder.AddAttribute(7, "ShowValue", false);
                builder.AddAttribute(8, "Mode", ProgressBarMode.Indeterminate);
                builder.AddAttribute(9, "Size", ProgressBarCircularSize.Large);
                builder.CloseComponent();
                builder.CloseElement();
            }
            else if (_error != null)
            {
                builder.OpenComponent<RadzenAlert>(10);
                builder.AddAttribute(11, "AlertStyle", AlertStyle.Danger);
                builder.AddAttribute(12, "Shade", Shade.Lighter);
                builder.AddAttribute(13, "ChildContent", new RenderFragment(RenderErrorContent));
                builder.CloseComponent();
            }
            else if (_product != null)
            {
                // The region scopes sequence numbers, so RenderProduct can count from 0 without
                // clashing with the numbers in this method.
                builder.OpenRegion(14);
                RenderProduct(builder, _product);
                builder.CloseRegion();
            }

            builder.CloseElement();
            // Placed after the closing div with its own sequence number, so the styles are present
            // whichever branch rendered.
            builder.AddMarkupContent(15, PageStyles);
        }

        /// <summary>
        /// Passed as the alert's ChildContent, so it reads _error at render time rather than when
        /// the fragment is created.
        /// </summary>
        private void RenderErrorContent(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, "<strong>Failed to load product</strong>");
            builder.OpenElement(1, "p");
            builder.AddAttribute(2, "class", "mb-0");
            // AddContent encodes its text, so an exception message appears as plain text even if
            // it contains angle brackets.
            builder.AddContent(3, _error);
            builder.CloseElement();
            builder.OpenComponent<RadzenButton>(4);
            builder.AddAttribute(5, "Text", "Go Back");
            builder.AddAttribute(6, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, () => Navigation.NavigateTo(ProductsUrl)));
            builder.AddAttribute(7, "class", "mt-2");
            builder.CloseComponent();
        }

        /// <summary>
        /// Lays out a full-width header card, then a row split into an 8-column and a 4-column
        /// side. Every card goes through AddCard with its own fixed sequence number, so the diff
        /// tracks each card even when optional ones are skipped.
        /// </summary>
        private void RenderProduct(RenderTreeBuilder builder, ProductPackage product)
        {
            AddCard(builder, 0, "mb-4", header => RenderHeader(header, product));

            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "class", "row");

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "col-lg-8");
            AddCard(builder, 5, "mb-4", content => RenderDescription(content, product));
            AddCard(builder, 6, "mb-4", content => RenderModules(content, product));
            // Null and empty screenshot lists both skip the card; RenderScreenshots relies on this
            // check when it dereferences Screenshots.
            if (product.Screenshots?.Any() == true)
            {
                AddCard(builder, 7, "mb-4", content => RenderScreenshots(content, product));
            }
            builder.CloseElement();

            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "col-lg-4");
            AddCard(builder, 10, "mb-4", content => RenderDetails(content, product));
            if (product.Theme != null)
            {
                // The lambda captures this already-checked, non-null theme instead of reading the
                // property again.
                var theme = product.Theme;
                AddCard(builder, 11, "mb-4", content => RenderTheme(content, theme));
            }
            if (_deploymentMode == "Multi")
            {
                // A null CSS class makes AddCard omit the class attribute; the method group
                // converts directly to a RenderFragment.
                AddCard(builder, 12, null, RenderApplyToDomain);
            }
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// Builds a flex row: on the left an icon or placeholder with the name, version, author and
        /// badges; on the right the back button and the install control.
        /// </summary>
        private void RenderHeader(RenderTreeBuilder builder, ProductPackage product)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "d-flex justify-content-between align-items-start");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "d-flex gap-4");

            // A null or empty Icon falls back to a placeholder box containing a Material icon.
            if (!string.IsNullOrEmpty(product.Icon))
            {
                builder.OpenElement(4, "img");
                builder.AddAttribute(5, "src", product.Icon);
                builder.AddAttribute(6, "alt", product.Name);
                builder.AddAttribute(7, "class", "product-icon-large");
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(8, "div");
                builder.AddAttribute(9, "class", "product-icon-placeholder-large");
                builder.OpenComponent<RadzenIcon>(10);
                builder.AddAttribute(11, "Icon", "inventory_2");
                builder.CloseComponent();
                builder.CloseElement();
            }

            builder.OpenElement(12, "div");

            builder.OpenElement(13, "h2");
            builder.AddAttribute(14, "class", "mb-1");
            builder.AddAttribute(15, "style", "font-weight: 600;");
            builder.AddContent(16, product.Name);
            builder.CloseElement();

            builder.OpenElement(17, "p");
            builder.AddAttribute(18, "class", "text-muted mb-2");
            // The pieces join into one line; for example, Version "2.0" with Author "Acme" renders
            // "v2.0 by Acme".
            builder.AddContent(19, "v");
            builder.AddContent(20, product.Version);
            builder.AddContent(21, " by ");
            builder.AddContent(22, product.Author);
            builder.CloseElement();

            builder.OpenElement(23, "div");
            builder.AddAttribute(24, "class", "d-flex gap-2 flex-wrap");
            if (!string.IsNullOrEmpty(product.Category))
            {
                builder.OpenComponent<RadzenBadge>(25);
                builder.AddAttribute(26, "Text", product.Category);
                builder.AddAttribute(27, "BadgeStyle", BadgeStyle.Info);
                builder.CloseComponent();
            }
            // The pricing tier badge is always shown; the DTO default of "Free" applies when the
            // payload omits it.
            builder.OpenComponent<RadzenBadge>(28);
            builder.AddAttribute(29, "Text", product.PricingTier);
            builder.AddAttribute(30, "BadgeStyle", BadgeStyle.Light);
            builder.CloseComponent();
            // The install count appears only when it is positive; for example, 42 renders " 42
            // installs" after the download icon.
            if (product.Deployments > 0)
            {
                builder.OpenElement(31, "span");
                builder.AddAttribute(32, "class", "text-muted");
                builder.OpenComponent<RadzenIcon>(33);
                builder.AddAttribute(34, "Icon", "download");
                builder.CloseComponent();
                builder.AddContent(35, " ");
                builder.AddContent(36, product.Deployments);
                builder.AddContent(37, " installs");
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(38, "div");
            builder.AddAttribute(39, "class", "d-flex gap-2");
            builder.OpenComponent<RadzenButton>(40);
            builder.AddAttribute(41, "Icon", "arrow_back");
            builder.AddAttribute(42, "ButtonStyle", ButtonStyle.Light);
            builder.AddAttribute(43, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, () => Navigation.NavigateTo(ProductsUrl)));
            builder.CloseComponent();
            // Once installed, the button is disabled and has no click handler, so the install
            // cannot be triggered again from this page.
            if (_isInstalled)
            {
                builder.OpenComponent<RadzenButton>(44);
                builder.AddAttribute(45, "Text", "Installed");
                builder.AddAttribute(46, "Icon", "check");
                builder.AddAttribute(47, "ButtonStyle", ButtonStyle.Success);
                builder.AddAttribute(48, "Disabled", true);
                builder.CloseComponent();
            }
            else
            {
                builder.OpenComponent<RadzenButton>(49);
                builder.AddAttribute(50, "Text", "Install");
                builder.AddAttribute(51, "Icon", "download");
                builder.AddAttribute(52, "ButtonStyle", ButtonStyle.Primary);
                // Because the callback is created with this component as its receiver, the page
                // re-renders after InstallProductAsync completes. That render picks up the reset
                // _installing flag and any new _isInstalled value.
                builder.AddAttribute(53, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, InstallProductAsync));
                // Reads the field at render time; InstallProductAsync forces a render after
                // setting it so the busy state appears during the request.
                builder.AddAttribute(54, "IsBusy", _installing);
                builder.CloseComponent();
            }
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// Shows the description text, followed by a row of secondary badges when the product has
        /// at least one tag.
        /// </summary>
        private static void RenderDescription(RenderTreeBuilder builder, ProductPackage product)
        {
            builder.AddMarkupContent(0, "<h4 class=\"mb-3\">Description</h4>");
            builder.OpenElement(1, "p");
            builder.AddContent(2, product.Description);
            builder.CloseElement();

            // Tags defaults to an empty array, but a JSON null would replace that default, so the
            // null-conditional Any check covers both cases.
            if (product.Tags?.Any() == true)
            {
                builder.OpenElement(3, "div");
                builder.AddAttribute(4, "class", "mt-3");
                // Every badge reuses sequence numbers 5 to 9; this works because the numbers
                // identify the source position, and the loop repeats one position.
                foreach (var tag in product.Tags)
                {
                    builder.OpenComponent<RadzenBadge>(5);
                    builder.AddAttribute(6, "Text", tag);
                    builder.AddAttribute(7, "BadgeStyle", BadgeStyle.Secondary);
                    builder.AddAttribute(8, "Shade", Shade.Lighter);
                    builder.AddAttribute(9, "class", "me-1");
                    builder.CloseComponent();
                }
                builder.CloseElement();
            }
        }

        /// <summary>
        /// The heading shows the module count; three modules render "Included Modules (3)". The
        /// list is sorted by Order, ascending, and OrderBy is stable, so modules with equal Order
        /// keep their payload order.
        /// </summary>
        private static void RenderModules(RenderTreeBuilder builder, ProductPackage product)
        {
            builder.OpenElement(0, "h4");
            builder.AddAttribute(1, "class", "mb-3");
            builder.AddContent(2, "Included Modules (");
            builder.AddContent(3, product.Modules.Length);
            builder.AddContent(4, ")");
            builder.CloseElement();

            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "modules-grid");
            foreach (var module in product.Modules.OrderBy(m => m.Order))
            {
                builder.OpenElement(7, "div");
                builder.AddAttribute(8, "class", "module-item");

                builder.OpenElement(9, "div");
                builder.AddAttribute(10, "class", "d-flex justify-content-between align-items-center");

                builder.OpenElement(11, "div");
                builder.OpenElement(12, "strong");
                builder.AddContent(13, module.ModuleId);
                builder.CloseElement();
                // Required and Locked are independent flags, so a module can show both badges side
                // by side.
                if (module.Required)
                {
                    builder.OpenComponent<RadzenBadge>(14);
                    builder.AddAttribute(15, "Text", "Required");
                    builder.AddAttribute(16, "BadgeStyle", BadgeStyle.Danger);
                    builder.AddAttribute(17, "Shade", Shade.Lighter);
                    builder.AddAttribute(18, "class", "ms-2");
                    builder.CloseComponent();
                }
                if (module.Locked)
                {
                    builder.OpenComponent<RadzenBadge>(19);
                    builder.AddAttribute(20, "Text", "Locked");
                    builder.AddAttribute(21, "BadgeStyle", BadgeStyle.Warning);
                    builder.AddAttribute(22, "Shade", Shade.Lighter);
                    builder.AddAttribute(23, "class", "ms-1");
                    builder.CloseComponent();
                }
                builder.CloseElement();

                builder.OpenElement(24, "div");
                // The right-hand div is always emitted so the row's space-between layout stays the
                // same; it holds "Optional" only for modules not enabled by default.
                if (!module.EnabledByDefault)
                {
                    builder.AddMarkupContent(25, "<span class=\"text-muted\">Optional</span>");
                }
                builder.CloseElement();

                builder.CloseElement();

                // A non-empty version constraint appears as small muted text below the module row.
                if (!string.IsNullOrEmpty(module.VersionConstraint))
                {
                    builder.OpenElement(26, "small");
                    builder.AddAttribute(27, "class", "text-muted");
                    builder.AddContent(28, module.VersionConstraint);
                    builder.CloseElement();
                }

                builder.CloseElement();
            }
            builder.CloseElement();
        }

        /// <summary>
        /// Called only after the caller has checked that at least one screenshot exists, which is
        /// why Screenshots is dereferenced with the null-forgiving operator.
        /// </summary>
        private static void RenderScreenshots(RenderTreeBuilder builder, ProductPackage product)
        {
            builder.AddMarkupContent(0, "<h4 class=\"mb-3\">Screenshots</h4>");
            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "class", "screenshots-grid");
            foreach (var screenshot in product.Screenshots!)
            {
                builder.OpenElement(3, "img");
                // Each screenshot string is used directly as the image source.
                builder.AddAttribute(4, "src", screenshot);
                builder.AddAttribute(5, "alt", "Screenshot");
                builder.AddAttribute(6, "class", "screenshot-img");
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        /// <summary>
        /// Renders a label/value list followed by optional external links. Each row goes through
        /// AddInfoItem with its own sequence number, so the optional License row does not disturb
        /// the others.
        /// </summary>
        private static void RenderDetails(RenderTreeBuilder builder, ProductPackage product)
        {
            builder.AddMarkupContent(0, "<h4 class=\"mb-3\">Details</h4>");

            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "class", "info-list");
            AddInfoItem(builder, 3, "Version", product.Version);
            AddInfoItem(builder, 4, "Author", product.Author);
            // The format gives the abbreviated month name, the day without a leading zero and a
            // four-digit year, using the current culture.
            AddInfoItem(builder, 5, "Published", product.PublishedDate.ToString("MMM d, yyyy"));
            // Shown as the minimum platform version; for example, "3.1" becomes "MelnoLia 3.1+".
            // An empty value still renders "MelnoLia +".
            AddInfoItem(builder, 6, "Requires", "MelnoLia " + product.RequiredMelnoLiaVersion + "+");
            // The License row appears only when a license is present; the other rows always
            // render, even with empty values.
            if (!string.IsNullOrEmpty(product.License))
            {
                AddInfoItem(builder, 7, "License", product.License);
            }
            builder.CloseElement();

            // The divider and link block appear when at least one of the two URLs is non-empty,
            // and each link then has its own check.
            if (!string.IsNullOrEmpty(product.ProjectUrl) || !string.IsNullOrEmpty(product.RepositoryUrl))
            {
                builder.AddMarkupContent(8, "<hr>");
                builder.OpenElement(9, "div");
                builder.AddAttribute(10, "class", "d-flex flex-column gap-2");
                if (!string.IsNullOrEmpty(product.ProjectUrl))
                {
                    // The leading space in the text separates the label from the icon inside the
                    // anchor.
                    AddExternalLink(builder, 11, product.ProjectUrl, "open_in_new", " Documentation");
                }
                if (!string.IsNullOrEmpty(product.RepositoryUrl))
                {
                    AddExternalLink(builder, 12, product.RepositoryUrl, "code", " Source Code");
                }
                builder.CloseElement();
            }
        }

        /// <summary>
        /// Shows one swatch per non-empty colour, with the colour string placed directly into an
        /// inline background style, followed by an optional font line.
        /// </summary>
        private static void RenderTheme(RenderTreeBuilder builder, ProductTheme theme)
        {
            builder.AddMarkupContent(0, "<h4 class=\"mb-3\">Theme</h4>");

            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "class", "theme-preview");
            if (!string.IsNullOrEmpty(theme.PrimaryColor))
            {
                builder.OpenElement(3, "div");
                builder.AddAttribute(4, "class", "color-swatch");
                builder.AddAttribute(5, "style", "background: " + theme.PrimaryColor + ";");
                builder.AddContent(6, "Primary");
                builder.CloseElement();
            }
            if (!string.IsNullOrEmpty(theme.AccentColor))
            {
                builder.OpenElement(7, "div");
                builder.AddAttribute(8, "class", "color-swatch");
                builder.AddAttribute(9, "style", "background: " + theme.AccentColor + ";");
                builder.AddContent(10, "Accent");
                builder.CloseElement();
            }
            builder.CloseElement();

            // The font line appears only when a font family is given; its value is added as
            // encoded text.
            if (!string.IsNullOrEmpty(theme.FontFamily))
            {
                builder.OpenElement(11, "p");
                builder.AddAttribute(12, "class", "mt-2 mb-0");
                builder.OpenElement(13, "small");
                builder.AddAttribute(14, "class", "text-muted");
                builder.AddContent(15, "Font: ");
                builder.AddContent(16, theme.FontFamily);
                builder.CloseElement();
                builder.CloseElement();
            }
        }

        /// <summary>
        /// An instance method because its button needs the injected NavigationManager; the button
        /// sends the user to the new-domain route.
        /// </summary>
        private void RenderApplyToDomain(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, "<h4 class=\"mb-3\">Apply to Domain</h4>");
            builder.AddMarkupContent(1, "<p class=\"text-muted mb-3\">Configure a domain with this product's modules.</p>");
            builder.OpenComponent<RadzenButton>(2);
            builder.AddAttribute(3, "Text", "Configure Domain");
            builder.AddAttribute(4, "Icon", "language");
            builder.AddAttribute(5, "ButtonStyle", ButtonStyle.Secondary);
            builder.AddAttribute(6, "Style", "width: 100%;");
            builder.AddAttribute(7, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, () => Navigation.NavigateTo("/admin/deployment/domains/new")));
            builder.CloseComponent();
        }

        /// <summary>
        /// The region lets each caller identify a card by one sequence number, while the card's own
        /// frames use the fixed numbers 0 to 2. A null cssClass leaves out the class attribute
        /// entirely.
        /// </summary>
        private static void AddCard(RenderTreeBuilder builder, int sequence, string? cssClass, RenderFragment content)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<RadzenCard>(0);
            if (cssClass != null)
            {
                builder.AddAttribute(1, "class", cssClass);
            }
            builder.AddAttribute(2, "ChildContent", content);
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Renders one label/value row inside its own region; a null value produces an empty value
        /// span.
        /// </summary>
        private static void AddInfoItem(RenderTreeBuilder builder, int sequence, string label, string? value)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "info-item");
            builder.OpenElement(2, "span");
            builder.AddAttribute(3, "class", "info-label");
            builder.AddContent(4, label);
            builder.CloseElement();
            builder.OpenElement(5, "span");
            builder.AddAttribute(6, "class", "info-value");
            builder.AddContent(7, value);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// When the URL fails the scheme check below, the href value is null and Blazor omits the
        /// attribute, so the anchor renders as inert text with its icon. The target of _blank opens
        /// valid links in a new tab.
        /// </summary>
        private static void AddExternalLink(RenderTreeBuilder builder, int sequence, string url, string icon, string text)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "a");
            // Only http and https links get an href, so a script URL in the payload cannot run.
            builder.AddAttribute(1, "href", url.StartsWith("https://", StringComparison.OrdinalIgnoreCase) || url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) ? url : null);
            builder.AddAttribute(2, "target", "_blank");
            builder.AddAttribute(3, "class", "link-external");
            builder.OpenComponent<RadzenIcon>(4);
            builder.AddAttribute(5, "Icon", icon);
            builder.CloseComponent();
            builder.AddContent(6, text);
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Blazor renders once while this await is pending, which shows the spinner, and again
        /// after it completes, which shows the result.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await LoadProductAsync();
        }

        /// <summary>
        /// Makes two sequential GETs, mode first and then product. Any exception from either,
        /// including the non-success status errors that GetFromJsonAsync raises (such as a 404),
        /// becomes the displayed error. "Product not found" appears only when the product body
        /// deserializes to null.
        /// </summary>
        private async Task LoadProductAsync()
        {
            // Resets to the loading state with no stale error before fetching.
            _loading = true;
            _error = null;

            try
            {
                // Relative request paths are resolved against the base address of the named
                // client.
                using var http = HttpClientFactory.CreateClient("LocalApi");

                // Get deployment mode
                var mode = await http.GetFromJsonAsync<DeploymentModeResponse>("/api/deployment/mode");
                // A null response or a missing Mode falls back to "Single".
                _deploymentMode = mode?.Mode ?? "Single";
                // Uses ordinal string equality, so only an exact match with the route ID marks the
                // product as installed.
                _isInstalled = mode?.ActiveProductId == ProductId;

                var product = await http.GetFromJsonAsync<ProductPackage>($"/api/products/{ProductId}");

                if (product != null)
                {
                    _product = product;
                }
                else
                {
                    _error = "Product not found";
                }
            }
            catch (Exception ex)
            {
                // The product stays null here, so the render shows the error alert.
                _error = ex.Message;
            }
            finally
            {
                // Runs on both success and failure, so the page always leaves the spinner once the
                // load finishes.
                _loading = false;
            }
        }

        /// <summary>
        /// Asks for confirmation, sets the busy flag, attaches a bearer token when one is
        /// available, posts the apply request, then reports the result in a notification.
        /// </summary>
        private async Task InstallProductAsync()
        {
            // The message is passed as markup, which is why it contains <strong> and <br/>. The
            // product name and version are HTML-encoded into it.
            var confirm = await DialogService.Confirm(
                builder => builder.AddMarkupContent(0, $"Install <strong>{WebUtility.HtmlEncode(_product?.Name)}</strong> v{WebUtility.HtmlEncode(_product?.Version)}?<br/><br/>" +
                $"This will install {_product?.Modules.Length ?? 0} modules and may require a restart."),
                "Install Product",
                new ConfirmOptions { OkButtonText = "Install", CancelButtonText = "Cancel" }
            );

            // Confirm returns a nullable bool, and closing the dialog without a choice yields
            // null, so only an explicit OK continues.
            if (confirm != true) return;

            _installing = true;
            // Without this explicit render the busy spinner would not appear until the whole
            // handler had finished.
            StateHasChanged();

            try
            {
                using var http = HttpClientFactory.CreateClient("LocalApi");
                // The Authorization header is set only for a non-empty token; otherwise the
                // request goes out without one.
                var token = await AuthStateProvider.GetAccessTokenAsync();
                if (!string.IsNullOrEmpty(token))
                    http.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);

                // Posts an empty anonymous object, which serializes to "{}".
                var response = await http.PostAsJsonAsync($"/api/products/{ProductId}/apply", new { });
                // PostAsJsonAsync does not throw on error status codes, so the body is parsed
                // whatever the status. A JSON error body shows its Error text, while a body that
                // is not JSON throws and reaches the catch block.
                var result = await response.Content.ReadFromJsonAsync<ProductApplyResult>();

                // Success requires a non-null result whose Success is true; the RequiresRestart
                // flag then chooses between the two messages.
                if (result?.Success == true)
                {
                    NotificationService.Notify(NotificationSeverity.Success, "Product Installed",
                        result.RequiresRestart ? "Product installed successfully. Please restart the application." : "Product installed successfully.",
                        duration: 3000);
                    // The next render, triggered when the event handler completes, switches the
                    // header to the disabled Installed button.
                    _isInstalled = true;
                }
                else
                {
                    // A null result, or a result without an Error, is reported as "Unknown error".
                    NotificationService.Notify(NotificationSeverity.Error, "Installation Failed",
                        result?.Error ?? "Unknown error", duration: 3000);
                }
            }
            catch (Exception ex)
            {
                NotificationService.Notify(NotificationSeverity.Error, "Error", ex.Message, duration: 3000);
            }
            finally
            {
                // Runs whether the request succeeded, failed or threw, so the button never stays
                // busy.
                _installing = false;
            }
        }

        #region Local DTOs

        /// <summary>
        /// Deserialized by System.Net.Http.Json with web defaults, so property names in the JSON
        /// match case-insensitively; mode and active product ID are both optional.
        /// </summary>
        private class DeploymentModeResponse
        {
            public string? Mode { get; set; }
            public string? ActiveProductId { get; set; }
        }

        /// <summary>
        /// Read from the apply response; Success and RequiresRestart default to false when missing.
        /// </summary>
        private class ProductApplyResult
        {
            public bool Success { get; set; }
            public string? Error { get; set; }
            public bool RequiresRestart { get; set; }
        }

        /// <summary>
        /// The initializers apply only when the JSON omits a property; an explicit null in the
        /// payload overrides them.
        /// </summary>
        private class ProductPackage
        {
            public string Id { get; set; } = "";
            public string Name { get; set; } = "";
            public string Version { get; set; } = "";
            public string Description { get; set; } = "";
            public string Author { get; set; } = "";
            public string? Icon { get; set; }
            /// <summary>
            /// Both null and the empty default hide the category badge.
            /// </summary>
            public string? Category { get; set; } = "";
            public string[] Tags { get; set; } = Array.Empty<string>();
            public string[]? Screenshots { get; set; }
            public ProductModule[] Modules { get; set; } = Array.Empty<ProductModule>();
            public ProductTheme? Theme { get; set; }
            public string RequiredMelnoLiaVersion { get; set; } = "";
            public string PricingTier { get; set; } = "Free";
            public string? License { get; set; }
            public DateTime PublishedDate { get; set; }
            public int Deployments { get; set; }
            public string? ProjectUrl { get; set; }
            public string? RepositoryUrl { get; set; }
        }

        /// <summary>
        /// EnabledByDefault defaults to true, so a module whose payload omits it is not labelled
        /// "Optional".
        /// </summary>
        private class ProductModule
        {
            public string ModuleId { get; set; } = "";
            public bool EnabledByDefault { get; set; } = true;
            public string? VersionConstraint { get; set; }
            public bool Required { get; set; }
            public bool Locked { get; set; }
            public int Order { get; set; }
        }

        /// <summary>
        /// All three properties are optional; each one renders only when it is non-empty.
        /// </summary>
        private class ProductTheme
        {
            public string? PrimaryColor { get; set; }
            public string? AccentColor { get; set; }
            public string? FontFamily { get; set; }
        }

        #endregion

        /// <summary>
        /// Applied to the page as ProductDetails.InteractiveServerRenderMode, this attribute
        /// supplies the built-in InteractiveServer render mode.
        /// </summary>
        private sealed class InteractiveServerRenderModeAttribute : RenderModeAttribute
        {
            public override IComponentRenderMode Mode => RenderMode.InteractiveServer;
        }
    }
}
