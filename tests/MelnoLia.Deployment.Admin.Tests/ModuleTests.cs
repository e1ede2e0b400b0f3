/*
 * Checks DeploymentAdminModule and ModuleBundles directly, without the host. One test checks the
 * endpoints the module registers on initialize, and the other checks how bundle ids expand into
 * module ids.
 */
using MelnoLia.AMS.Models;
using MelnoLia.Deployment.Admin.Models;
using Microsoft.Extensions.Logging.Abstractions;

namespace MelnoLia.Deployment.Admin.Tests;

public class ModuleTests
{
    [Fact]
    public async Task InitializeAsync_registers_the_seven_admin_pages_five_in_the_menu()
    {
        var module = new DeploymentAdminModule();
        await module.InitializeAsync(new ModuleContext { LoggerFactory = NullLoggerFactory.Instance });

        // Seven endpoints with orders 900 through 906, in registration order.
        Assert.Equal(Enumerable.Range(900, 7), module.EndPoints.Select(e => e.Order));
        Assert.Equal(["Deployment", "Products", "Domains", "Platform Settings", "Test Data"],
            module.EndPoints.Where(e => e.VisibleInMenu).Select(e => e.Text));
    }

    [Fact]
    public void GetModuleIdsForBundles_adds_required_bundles_and_ignores_unknown_ids()
    {
        // "marketplace" also brings in the bundles it requires, eight module ids in all, and the
        // unknown bundle id adds nothing.
        var ids = ModuleBundles.GetModuleIdsForBundles(["marketplace", "no-such-bundle"]);

        Assert.Equal(8, ids.Count);
        Assert.Contains("MelnoLia.Auth.Core", ids);
        Assert.Contains("MelnoLia.Commerce.Public", ids);
        Assert.Contains("MelnoLia.Marketplace.Trader", ids);
        Assert.Empty(ModuleBundles.GetModuleIdsForBundles(["no-such-bundle"]));
    }
}
