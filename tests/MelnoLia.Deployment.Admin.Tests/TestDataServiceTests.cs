/*
 * Calls the test data service directly against domains in the shared host. It covers seeding into
 * a tenant database, the error texts for an unknown domain, a missing internal key and a rejected
 * key, full and partial resets with reseeding, and applying module bundles. WithKey builds a
 * separate service that shares the host's store and HTTP client factory but has its own
 * configuration.
 */
using MelnoLia.Deployment.Admin.Models;
using MelnoLia.Deployment.Admin.Services;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;

namespace MelnoLia.Deployment.Admin.Tests;

[Collection("host")]
public class TestDataServiceTests(HostFixture host)
{
    private ITestDataService Service => host.TestDataService;

    [Fact]
    public async Task Seeding_repairs_a_new_tenant_database_and_stores_the_rows_there()
    {
        var domain = host.AddDomain(host.NextTenant());
        Assert.False(await Service.HasTestDataAsync(domain.Id));

        var result = await Service.SeedTestDataAsync(domain.Id, TestDataProfiles.Minimal);

        Assert.True(result.Success, result.Error);
        // The exact counts that the Minimal profile seeds, reviews included at zero.
        Assert.Equal(new Dictionary<string, int>
        {
            ["Categories"] = 5, ["Products"] = 10, ["Customers"] = 5, ["Orders"] = 10, ["Reviews"] = 0, ["Discounts"] = 3, ["ShippingMethods"] = 3
        }, await Service.GetEntityCountsAsync(domain.Id));
        Assert.True(await Service.HasTestDataAsync(domain.Id));
        var status = await Service.GetSeedingStatusAsync(domain.Id);
        Assert.True(status.HasBeenSeeded);
        Assert.Equal("minimal", status.LastProfileUsed);
    }

    [Fact]
    public async Task Seeding_fails_for_an_unknown_domain_without_the_internal_key_and_when_the_tenant_refuses_the_key()
    {
        Assert.Equal("Domain not found: nope", (await Service.SeedTestDataAsync("nope", TestDataProfiles.Minimal)).Error);

        var domain = host.AddDomain("nokey.example");
        // With no internal key configured, seeding fails before the tenant is called.
        var result = await WithKey(null).SeedTestDataAsync(domain.Id, TestDataProfiles.Minimal);
        Assert.StartsWith("Auth:InternalServiceKey is not configured", result.Error);

        var refused = host.AddDomain(host.NextTenant());
        // A key the tenant rejects fails seeding, and it fails a reset's reseed step with the
        // "Reseed failed:" prefix.
        result = await WithKey("wrong-key").SeedTestDataAsync(refused.Id, TestDataProfiles.Minimal);
        Assert.StartsWith("The tenant rejected", result.Error);
        var reset = await WithKey("wrong-key").ResetDataAsync(refused.Id, new DataResetRequest
        {
            EntityTypes = [ResetableEntityType.Orders], ReseedAfterReset = true, ReseedProfileId = "minimal"
        });
        Assert.StartsWith("Reseed failed: The tenant rejected", reset.Error);
    }

    /// <summary>
    /// Only Auth:InternalServiceKey is configured here; null leaves the key unset.
    /// </summary>
    private TestDataService WithKey(string? internalKey) => new(host.Store, new TestDataFactory(),
        host.App.Services.GetRequiredService<IHttpClientFactory>(),
        new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?> { ["Auth:InternalServiceKey"] = internalKey }).Build(),
        NullLogger<TestDataService>.Instance);

    [Fact]
    public async Task Reset_all_empties_the_tenant_and_a_reset_can_reseed_with_a_profile()
    {
        var domain = host.AddDomain(host.NextTenant());
        await Service.SeedTestDataAsync(domain.Id, TestDataProfiles.Minimal);

        // Resetting All deletes the Minimal profile's ten products and leaves every count at zero.
        var reset = await Service.ResetDataAsync(domain.Id, new DataResetRequest { EntityTypes = [ResetableEntityType.All] });
        Assert.True(reset.Success, reset.Error);
        Assert.Equal(10, reset.EntitiesDeleted["Products"]);
        Assert.All((await Service.GetEntityCountsAsync(domain.Id)).Values, count => Assert.Equal(0, count));

        // Resetting only Orders with a reseed brings the products back to ten after the full
        // reset.
        await Service.ResetDataAsync(domain.Id, new DataResetRequest
        {
            EntityTypes = [ResetableEntityType.Orders], ReseedAfterReset = true, ReseedProfileId = "minimal"
        });
        Assert.Equal(10, (await Service.GetEntityCountsAsync(domain.Id))["Products"]);
    }

    [Fact]
    public async Task Applying_bundles_sets_the_domain_modules_and_the_status_shows_the_bundles()
    {
        var domain = host.AddDomain("bundles.example");

        var result = await Service.ApplyModuleBundlesAsync(domain.Id, ["marketplace"]);

        Assert.True(result.Success, result.Error);
        Assert.Equal(8, domain.EnabledModuleIds.Count);
        // The status lists "marketplace" together with the bundles it pulled in, and an unknown
        // domain id gives the not-found error.
        Assert.Equal(["auth", "ecommerce", "marketplace"], (await Service.GetSeedingStatusAsync(domain.Id)).EnabledBundles);
        Assert.Equal("Domain not found: nope", (await Service.ApplyModuleBundlesAsync("nope", ["auth"])).Error);
    }
}
