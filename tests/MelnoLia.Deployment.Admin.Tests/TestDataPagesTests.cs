/*
 * Drives the TestData and DomainTestData pages against the shared host, then checks the results
 * through the host's store and the test data service. Each test takes its own tenant from
 * NextTenant, so seeding reaches a tenant database that the host serves. The flows covered are
 * Quick Deploy, Seed Now, full Reset, bundle selection, profile seeding, Reset & Reseed and
 * resetting selected types.
 */
using Bunit;
using MelnoLia.Deployment.Admin.Models;
using MelnoLia.Deployment.Admin.Pages;
using MelnoLia.Deployment.Admin.Services;
using Microsoft.Extensions.DependencyInjection;
using Radzen.Blazor;

namespace MelnoLia.Deployment.Admin.Tests;

[Collection("host")]
public class TestDataPagesTests(HostFixture host)
{
    private ITestDataService Service => host.TestDataService;

    [Fact]
    public async Task Quick_deploy_creates_the_domain_with_its_bundles_and_seeds_it_and_reuses_an_existing_hostname()
    {
        var hostname = host.NextTenant();
        // Quick Deploy places the database at data/domains/<hostname>.db; any file left from an
        // earlier run is deleted so that old rows don't change the counts.
        var database = Path.Combine(AppContext.BaseDirectory, "data", "domains", $"{hostname}.db");
        if (File.Exists(database)) File.Delete(database);
        using var ctx = host.NewContext();
        var dialogs = ctx.Render<RadzenDialog>();
        var page = ctx.Render<TestData>();
        page.WaitForElement(".stat-card");

        var deployed = HostFixture.Button(page, "Quick Deploy").ClickAsync(new());
        dialogs.WaitForElement("input[name=hostname]");
        // Deploy stays disabled until a hostname has been entered.
        Assert.True(HostFixture.Button(dialogs, "Deploy").HasAttribute("disabled"));
        await dialogs.Find("input[name=hostname]").ChangeAsync(new() { Value = hostname });
        // Selecting Marketplace gives the eight module ids checked below, which include its
        // required bundles.
        await dialogs.FindAll("label.bundle-toggle").First(l => l.TextContent.Contains("Marketplace")).QuerySelector(".rz-chkbox-box")!.ClickAsync(new());
        await dialogs.Find(".rz-dropdown").ClickAsync(new());
        await dialogs.FindAll(".rz-dropdown-item").First(item => item.TextContent.Contains("Minimal")).ClickAsync(new());
        await HostFixture.Button(dialogs, "Deploy").ClickAsync(new());
        await deployed;

        var domain = host.Store.GetDomains().Single(d => d.Hostname == hostname);
        // The Minimal profile seeds ten products.
        Assert.Equal(8, domain.EnabledModuleIds.Count);
        Assert.Equal($"Data Source={database}", domain.ConnectionString);
        Assert.Equal(10, (await Service.GetEntityCountsAsync(domain.Id))["Products"]);
        page.WaitForAssertion(() => Assert.Contains("minimal",
            page.FindAll(".domain-card").Single(c => c.TextContent.Contains(hostname)).TextContent));

        // Deploying an existing hostname returns that domain's id and adds no second domain.
        var again = await Service.QuickDeployAsync(new QuickDeployRequest { Hostname = hostname, ProfileId = "minimal" });
        Assert.Equal(domain.Id, again.DomainId);
        Assert.Single(host.Store.GetDomains(), d => d.Hostname == hostname);

        // The PostgreSQL provider leaves the connection string empty.
        await Service.QuickDeployAsync(new QuickDeployRequest { Hostname = "localhost:5289", DatabaseProvider = "PostgreSQL", ProfileId = "minimal" });
        Assert.Equal("", host.Store.GetDomains().Single(d => d.Hostname == "localhost:5289").ConnectionString);
    }

    [Fact]
    public async Task Seed_now_seeds_a_domain_and_reset_empties_it()
    {
        var domain = host.AddDomain(host.NextTenant());
        using var ctx = host.NewContext();
        var dialogs = ctx.Render<RadzenDialog>();
        var page = ctx.Render<TestData>();
        page.WaitForAssertion(() => Assert.Contains(domain.Hostname, page.Markup));

        await page.FindAll(".domain-card").Single(c => c.TextContent.Contains(domain.Hostname)).QuerySelectorAll("button")
            .First(b => b.TextContent.Contains("Seed Now")).ClickAsync(new());
        // Seed Now gives fifty products, where Minimal gives ten.
        Assert.Equal(50, (await Service.GetEntityCountsAsync(domain.Id))["Products"]);
        Assert.Contains("Seeded", page.FindAll(".domain-card").Single(c => c.TextContent.Contains(domain.Hostname)).TextContent);

        var reset = page.FindAll(".domain-card").Single(c => c.TextContent.Contains(domain.Hostname)).QuerySelectorAll("button")
            .First(b => b.TextContent.EndsWith("Reset")).ClickAsync(new());
        HostFixture.Confirm(dialogs, "Reset");
        await reset;
        Assert.StartsWith("Reset Complete", HostFixture.LastNotice(ctx));
        var counts = await Service.GetEntityCountsAsync(domain.Id);
        // After a full reset, every listed entity type counts zero.
        Assert.All(new[] { "Orders", "Customers", "Products", "Categories", "Discounts", "ShippingMethods" }, type => Assert.Equal(0, counts[type]));
    }

    [Fact]
    public async Task Domain_test_data_applies_bundles_seeds_resets_and_reseeds_and_resets_selected_types()
    {
        // The domain starts with the Auth bundle's modules, so only Authentication is shown as
        // selected.
        var domain = host.AddDomain(host.NextTenant(), ModuleBundles.Auth.ModuleIds.ToArray());
        using var ctx = host.NewContext();
        var dialogs = ctx.Render<RadzenDialog>();
        var page = ctx.Render<DomainTestData>(p => p.Add(x => x.DomainId, domain.Id));
        page.WaitForElement(".bundle-card");
        Assert.Equal(["Authentication"], page.FindAll(".bundle-card.selected h6").Select(h => h.TextContent));

        await page.FindAll(".bundle-card").First(c => c.TextContent.Contains("Marketplace")).ClickAsync(new());
        // Selecting Marketplace also selects E-Commerce, a bundle it requires.
        Assert.Equal(["Authentication", "E-Commerce", "Marketplace"], page.FindAll(".bundle-card.selected h6").Select(h => h.TextContent));
        await HostFixture.Button(page, "Apply Bundles").ClickAsync(new());
        Assert.Equal(8, domain.EnabledModuleIds.Count);

        await page.FindAll(".profile-card").First(c => c.TextContent.Contains("Minimal")).ClickAsync(new());
        // The first option switch is flipped; the counts below show ten products and no orders.
        await page.Find(".option-toggle .rz-switch").ClickAsync(new());
        await HostFixture.Button(page, "Seed Data").ClickAsync(new());
        var counts = await Service.GetEntityCountsAsync(domain.Id);
        Assert.Equal((10, 0), (counts["Products"], counts["Orders"]));

        var reseed = HostFixture.Button(page, "Reset & Reseed").ClickAsync(new());
        HostFixture.Confirm(dialogs, "Yes, Reset & Reseed");
        await reseed;
        Assert.Equal(10, (await Service.GetEntityCountsAsync(domain.Id))["Products"]);

        var hostname = domain.Hostname;
        // A hostname that the host does not serve makes the reseed fail; the real hostname is
        // restored afterwards.
        domain.Hostname = "localhost:5288";
        reseed = HostFixture.Button(page, "Reset & Reseed").ClickAsync(new());
        HostFixture.Confirm(dialogs, "Yes, Reset & Reseed");
        await reseed;
        Assert.StartsWith("Reset Failed", HostFixture.LastNotice(ctx));
        domain.Hostname = hostname;

        // Only Products is selected, so the products are removed and the five categories remain.
        await page.FindAll("label.reset-option").First(l => l.TextContent.Trim().EndsWith("Products")).QuerySelector(".rz-chkbox-box")!.ClickAsync(new());
        var reset = HostFixture.Button(page, "Reset Selected").ClickAsync(new());
        HostFixture.Confirm(dialogs, "Reset");
        await reset;
        counts = await Service.GetEntityCountsAsync(domain.Id);
        Assert.Equal((0, 5), (counts["Products"], counts["Categories"]));
    }
}
