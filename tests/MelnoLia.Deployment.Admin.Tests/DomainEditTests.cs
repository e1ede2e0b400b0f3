using Bunit;
using MelnoLia.Deployment.Admin.Pages;
using Microsoft.AspNetCore.Components.Web;

namespace MelnoLia.Deployment.Admin.Tests;

/// <summary>
/// Classes in one xUnit collection run one after another with the same fixture, so domains and
/// themes added here stay for later tests.
/// </summary>
[Collection("host")]
public class DomainEditTests(HostFixture host)
{
    /// <summary>
    /// Awaiting the click waits for the page's handler to finish, so the store and notices can be
    /// read right after.
    /// </summary>
    private static Task Click(IRenderedComponent<DomainEdit> page, string text) => HostFixture.Button(page, text).ClickAsync(new MouseEventArgs());

    [Fact]
    public async Task A_new_domain_is_saved_with_its_modules_and_an_empty_hostname_saves_nothing()
    {
        using var ctx = host.NewContext();
        var page = ctx.Render<DomainEdit>(p => p.Add(x => x.DomainId, "new"));
        // Waits for the module list so the page has loaded before any button is clicked.
        page.WaitForElement(".module-item");
        // Counted after the load, because earlier tests may already have added domains to the
        // shared store.
        var count = host.Store.GetDomains().Count;

        await Click(page, "Save Domain");
        Assert.Equal("Validation: Hostname is required", HostFixture.LastNotice(ctx));
        Assert.Equal(count, host.Store.GetDomains().Count);

        await page.Find("input[name=Hostname]").ChangeAsync(new() { Value = "localhost:5297" });
        await page.Find("input[name=DisplayName]").ChangeAsync(new() { Value = "New Shop" });
        // Ticks a single module. The assertion at the end then also shows that no other module was
        // saved for the new domain.
        await page.FindAll(".module-item").First(m => m.TextContent.Contains("MelnoLia.Email.Admin")).QuerySelector(".rz-chkbox-box")!.ClickAsync(new());
        await Click(page, "Save Domain");

        var saved = host.Store.GetDomains().Single(d => d.Hostname == "localhost:5297");
        Assert.Equal("New Shop", saved.DisplayName);
        Assert.Equal(["MelnoLia.Email.Admin"], saved.EnabledModuleIds);
    }

    [Fact]
    public async Task An_existing_domain_tests_its_connection_applies_product_modules_verifies_and_saves()
    {
        using var ctx = host.NewContext();
        var domain = host.AddDomain("localhost:5299");
        // Set before rendering so Apply Product Modules has a product to take modules from.
        domain.ProductId = "webshop";
        var page = ctx.Render<DomainEdit>(p => p.Add(x => x.DomainId, domain.Id));
        page.WaitForElement(".module-item");
        Assert.Equal("localhost:5299", page.Find("input[name=Hostname]").GetAttribute("value"));

        await Click(page, "Test Connection");
        Assert.Contains("Connected", page.Markup);
        // The folder in this path does not exist, so the database file cannot be opened and that
        // error reaches the notice.
        await page.Find("input[name=ConnectionString]").ChangeAsync(new() { Value = "Data Source=/no/such/folder/shop.db" });
        await Click(page, "Test Connection");
        Assert.Contains("Failed", page.Markup);
        Assert.Contains("unable to open database file", HostFixture.LastNotice(ctx));

        await Click(page, "Apply Product Modules");
        Assert.Equal("Modules Applied: Applied 4 modules from Web Shop", HostFixture.LastNotice(ctx));

        await Click(page, "Verify Config");
        Assert.StartsWith("Unreachable", HostFixture.LastNotice(ctx));

        // The assertions read the test's own domain object, so they pass only if saving changes
        // that very instance. Order() makes the module check independent of the order the page
        // keeps them in.
        await page.Find("input[name=DisplayName]").ChangeAsync(new() { Value = "Renamed" });
        await Click(page, "Save Domain");
        Assert.Equal("Renamed", domain.DisplayName);
        Assert.Equal(["MelnoLia.Auth.Core", "MelnoLia.Auth.Login", "MelnoLia.Commerce.Admin", "MelnoLia.Commerce.Public"],
            domain.EnabledModuleIds.Order());
    }

    [Fact]
    public async Task Verify_config_tells_the_tenants_own_connection_string_from_another()
    {
        using var ctx = host.NewContext();
        var domain = host.AddDomain(host.NextTenant());
        var page = ctx.Render<DomainEdit>(p => p.Add(x => x.DomainId, domain.Id));
        page.WaitForElement(".module-item");

        await Click(page, "Verify Config");
        Assert.StartsWith("Config Verified", HostFixture.LastNotice(ctx));

        // Only the form field changes between the two checks and no save is clicked, so a second,
        // different string must be reported as a mismatch.
        await page.Find("input[name=ConnectionString]").ChangeAsync(new() { Value = "Data Source=other.db" });
        await Click(page, "Verify Config");
        Assert.StartsWith("Config Mismatch", HostFixture.LastNotice(ctx));
    }

    [Fact]
    public async Task Themes_are_cloned_deleted_and_selected()
    {
        using var ctx = host.NewContext();
        // Answers every JavaScript confirm with true so the delete goes ahead.
        ctx.JSInterop.Setup<bool>("confirm", _ => true).SetResult(true);
        var domain = host.AddDomain("localhost:5298");
        var page = ctx.Render<DomainEdit>(p => p.Add(x => x.DomainId, domain.Id));
        page.WaitForElement(".module-item");
        Assert.Equal(2, page.FindAll(".theme-card").Count);

        await page.Find(".theme-clone").ClickAsync(new());
        Assert.Equal(3, page.FindAll(".theme-card").Count);
        // The clone endpoint names a copy after its source plus " (custom)", so the first clone
        // button belongs to Classic.
        Assert.Equal("Classic (custom)", host.Store.Themes.Single(t => t.DomainId == domain.Id).Name);

        // The count drops back to two only if the first delete button is the copy's, because the
        // host refuses to delete a template.
        await page.Find(".theme-delete").ClickAsync(new());
        Assert.Equal(2, page.FindAll(".theme-card").Count);
        Assert.DoesNotContain(host.Store.Themes, t => t.DomainId == domain.Id);

        await page.FindAll(".theme-card").First(c => c.TextContent.Contains("Midnight")).QuerySelector(".theme-select")!.ClickAsync(new());
        await Click(page, "Save Domain");
        Assert.Equal("midnight", domain.PublicThemeId);
    }
}
