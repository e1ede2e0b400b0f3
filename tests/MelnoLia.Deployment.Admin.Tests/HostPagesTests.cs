/*
 * Exercises the deployment admin pages against the shared host. The menu test fetches real HTML
 * from the admin URL over HTTP, and the other tests render pages with contexts from
 * HostFixture.NewContext, then check both the markup and the host's Store. Tests that need Multi
 * mode set MelnoLia:DeploymentMode on the live configuration and restore Single in a finally
 * block, because that configuration is shared by the whole collection. One test swaps in
 * HeldLibrary as the IHttpClientFactory to feed the product page crafted data and to hold an
 * install open.
 */
using System.Net.Http.Json;
using System.Text.RegularExpressions;
using Bunit;
using MelnoLia.Deployment.Admin.Pages;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Radzen.Blazor;

namespace MelnoLia.Deployment.Admin.Tests;

[Collection("host")]
public class HostPagesTests(HostFixture host)
{
    [Fact]
    public async Task The_menu_lists_the_five_visible_pages_and_each_link_opens_its_page()
    {
        using var http = new HttpClient { BaseAddress = new Uri(HostFixture.AdminUrl) };
        var home = await http.GetStringAsync("/");

        // Singleline lets '.' cross line breaks, and the lazy '.*?' stops at the first </nav>, so
        // only the menu block is matched.
        var links = Regex.Matches(home, "class=\"host-menu\".*?</nav>", RegexOptions.Singleline)[0].Value;
        // Collects the href values in document order, so the comparison below also checks the menu
        // order.
        var paths = Regex.Matches(links, "href=\"([^\"]+)\"").Select(m => m.Groups[1].Value).ToList();
        Assert.Equal(["/admin/deployment", "/admin/deployment/products", "/admin/deployment/domains",
            "/admin/deployment/platform", "/admin/deployment/test-data"], paths);
        // Zip pairs each menu path with the expected title at the same position; each page is then
        // fetched over HTTP and its <title> is checked.
        foreach (var (path, title) in paths.Zip(["Deployment Configuration", "Product Library", "Domain Management",
                     "Platform Settings", "Test Data Management"]))
        {
            Assert.Contains($"<title>{title}</title>", await http.GetStringAsync(path));
        }
    }

    [Fact]
    public async Task Deployment_shows_the_mode_and_product_and_a_pending_change_in_multi_mode_the_domain_count()
    {
        using var ctx = host.NewContext();
        // Set before rendering so that the current configuration panel shows this product.
        host.Store.ActiveProductId = "webshop";
        var page = ctx.Render<DeploymentMode>();
        page.WaitForAssertion(() => Assert.Contains("webshop", page.Find(".current-config").TextContent));

        // The second mode card is Multi, as the alert text below shows; clicking it only records a
        // pending change.
        await page.InvokeAsync(() => page.FindAll(".mode-card")[1].Click());
        // Whitespace runs are collapsed because the markup spreads the alert text across lines.
        page.WaitForAssertion(() => Assert.Contains("Switching to Multi mode", Regex.Replace(page.Find(".rz-alert").TextContent, @"\s+", " ")));

        // Mode is read when the page renders, so a fresh render is needed after the configuration
        // change.
        host.AddDomain("count.example");
        host.App.Configuration["MelnoLia:DeploymentMode"] = "Multi";
        try
        {
            var multi = ctx.Render<DeploymentMode>();
            // Every whitespace character is removed, so "Configured Domains: 4" becomes
            // "ConfiguredDomains:4". The expected count comes from the store because other tests
            // in the collection also add domains.
            multi.WaitForAssertion(() => Assert.Contains($"ConfiguredDomains:{host.Store.GetDomains().Count}",
                Regex.Replace(multi.Find(".current-config").TextContent, @"\s", "")));
        }
        finally
        {
            host.App.Configuration["MelnoLia:DeploymentMode"] = "Single";
        }
    }

    [Fact]
    public async Task Products_lists_the_library_narrows_by_search_and_category_and_installs()
    {
        using var ctx = host.NewContext();
        // No product is active, so the page offers Install rather than showing the product as
        // installed.
        host.Store.ActiveProductId = null;
        // RadzenDialog is rendered first so that dialogs opened by the page have a place to
        // appear.
        var dialogs = ctx.Render<RadzenDialog>();
        var page = ctx.Render<Products>();
        page.WaitForAssertion(() => Assert.Equal(3, page.FindAll(".product-card").Count));

        // Searching "crm" narrows the library to Member Portal alone, and clearing the box brings
        // back all three cards.
        await page.InvokeAsync(() => page.Find("input").Input("crm"));
        page.WaitForAssertion(() => Assert.Equal("Member Portal", page.Find(".product-card h4").TextContent), TimeSpan.FromSeconds(3));
        await page.InvokeAsync(() => page.Find("input").Input(""));
        page.WaitForAssertion(() => Assert.Equal(3, page.FindAll(".product-card").Count), TimeSpan.FromSeconds(3));

        await page.InvokeAsync(() => page.FindAll(".rz-selectbar .rz-button").First(b => b.TextContent.Contains("Community")).Click());
        page.WaitForAssertion(() => Assert.Single(page.FindAll(".product-card")));

        // Not awaited yet: the click stays pending until the confirm dialog is answered.
        var install = HostFixture.Button(page, "Install").ClickAsync(new());
        dialogs.WaitForAssertion(() => Assert.Equal("Member Portal", dialogs.Find("strong").TextContent));
        // The product name appears inside a strong element, and the dialog text must not show that
        // tag as literal text.
        Assert.DoesNotContain("<strong>", dialogs.Find(".rz-dialog").TextContent);
        HostFixture.Confirm(dialogs, "Install");
        await install;
        Assert.Contains("Installed", page.Find(".product-actions").TextContent);
        // Member Portal's id is "members", so the install reached the host's store.
        Assert.Equal("members", host.Store.ActiveProductId);
    }

    [Fact]
    public async Task Product_details_shows_the_product_installs_offers_a_domain_in_multi_mode_and_reports_an_unknown_id()
    {
        using var ctx = host.NewContext();
        host.Store.ActiveProductId = null;
        // Multi mode makes the page offer "Apply to Domain".
        host.App.Configuration["MelnoLia:DeploymentMode"] = "Multi";
        try
        {
            var dialogs = ctx.Render<RadzenDialog>();
            var page = ctx.Render<ProductDetails>(p => p.Add(x => x.ProductId, "webshop"));
            page.WaitForAssertion(() => Assert.Contains("Included Modules (5)", page.Markup));
            Assert.Contains("MelnoLia.Commerce.Public", page.Markup);
            Assert.Contains("Font: Inter", page.Markup);
            Assert.Contains("MelnoLia 3.1+", page.Markup);
            Assert.Contains("Apply to Domain", page.Markup);

            var install = HostFixture.Button(page, "Install").ClickAsync(new());
            HostFixture.Confirm(dialogs, "Install");
            await install;
            Assert.Contains("Installed", page.Markup);
            Assert.Equal("webshop", host.Store.ActiveProductId);
        }
        finally
        {
            host.App.Configuration["MelnoLia:DeploymentMode"] = "Single";
        }

        // Rendered after Single mode has been restored; the unknown id makes the page show its
        // load error and a Go Back button.
        var unknown = ctx.Render<ProductDetails>(p => p.Add(x => x.ProductId, "no-such-product"));
        unknown.WaitForAssertion(() => Assert.Contains("Failed to load product", unknown.Markup));
        await HostFixture.Button(unknown, "Go Back").ClickAsync(new());
        // Go Back must navigate to the product list.
        unknown.WaitForAssertion(() => Assert.EndsWith("/admin/deployment/products", ctx.Services.GetRequiredService<NavigationManager>().Uri));
    }

    [Fact]
    public async Task Product_details_encodes_the_payload_links_only_to_http_and_is_busy_while_installing()
    {
        using var ctx = host.NewContext();
        var library = new HeldLibrary();
        // Registered after NewContext added the host's factory; the later registration is the one
        // resolved, so the page talks only to HeldLibrary.
        ctx.Services.AddSingleton<IHttpClientFactory>(library);
        var dialogs = ctx.Render<RadzenDialog>();
        var page = ctx.Render<ProductDetails>(p => p.Add(x => x.ProductId, "odd"));
        page.WaitForAssertion(() => Assert.Contains("Source Code", page.Markup));
        // The "javascript:" project URL is rendered without an href, while the https repository
        // URL is kept.
        Assert.Equal([null, "https://example.com/odd"], page.FindAll("a.link-external").Select(a => a.GetAttribute("href")));

        var install = HostFixture.Button(page, "Install").ClickAsync(new());
        // The name is shown as the literal text "<em>Odd</em>", not parsed as markup.
        dialogs.WaitForAssertion(() => Assert.Equal("<em>Odd</em>", dialogs.Find("strong").TextContent));
        HostFixture.Confirm(dialogs, "Install");
        // While the held apply request is pending, the last button on the page stays disabled.
        page.WaitForAssertion(() => Assert.True(page.FindAll("button").Last().HasAttribute("disabled")));
        // Releases the held apply request, which lets the install finish.
        library.Apply.SetResult();
        await install;
        Assert.Contains("Installed", page.Markup);
    }

    /// <summary>A product library whose product carries markup and a script link, and whose install waits for the test.</summary>
    private sealed class HeldLibrary : HttpMessageHandler, IHttpClientFactory
    {
        /// <summary>
        /// Completed by the test; until then, every request ending in "/apply" waits on it.
        /// </summary>
        public TaskCompletionSource Apply { get; } = new();

        /// <summary>
        /// disposeHandler is false so that disposing a client leaves this shared handler usable;
        /// BaseAddress lets the page's relative URLs resolve.
        /// </summary>
        public HttpClient CreateClient(string name) => new(this, disposeHandler: false) { BaseAddress = new Uri(HostFixture.AdminUrl) };

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var path = request.RequestUri!.AbsolutePath;
            if (path.EndsWith("/apply")) await Apply.Task;
            // Each response keeps the default 200 status with a JSON body: the mode, the "odd"
            // product, or a success flag for any other path.
            return new HttpResponseMessage
            {
                Content = JsonContent.Create<object>(path switch
                {
                    "/api/deployment/mode" => new { mode = "Single" },
                    "/api/products/odd" => new { id = "odd", name = "<em>Odd</em>", version = "1.0", projectUrl = "javascript:alert(1)", repositoryUrl = "https://example.com/odd" },
                    _ => new { success = true }
                })
            };
        }
    }

    [Fact]
    public async Task Domains_lists_pauses_resumes_and_deletes()
    {
        using var ctx = host.NewContext();
        var domain = host.AddDomain("pause.example");
        var dialogs = ctx.Render<RadzenDialog>();
        var page = ctx.Render<Domains>();
        // Looked up again on each use because re-renders replace the card's elements.
        var card = () => page.FindAll(".domain-card").First(c => c.TextContent.Contains("pause.example"));
        page.WaitForAssertion(() => card());

        // Pause and then Resume each need "Yes" in the confirm dialog. The test reads IsActive
        // from the same DomainInfo object that it added to the store.
        var pause = card().QuerySelector("button[title='Pause domain']")!.ClickAsync(new());
        HostFixture.Confirm(dialogs, "Yes");
        await pause;
        Assert.False(domain.IsActive);
        var resume = card().QuerySelector("button[title='Resume domain']")!.ClickAsync(new());
        HostFixture.Confirm(dialogs, "Yes");
        await resume;
        Assert.True(domain.IsActive);

        var delete = card().QuerySelector("button[title='Delete']")!.ClickAsync(new());
        HostFixture.Confirm(dialogs, "Delete");
        await delete;
        // After deletion, the domain must be gone from both the store and the page.
        Assert.DoesNotContain(host.Store.GetDomains(), d => d.Id == domain.Id);
        Assert.DoesNotContain("pause.example", page.Markup);
    }
}
