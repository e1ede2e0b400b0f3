/*
 * Renders PlatformSettings against the shared host. Saving enabled modules must update both the
 * host's DomainContext and the ModuleRegistry's module states, and Reset must throw away unsaved
 * edits.
 */
using Bunit;
using MelnoLia.AMS.Services;
using MelnoLia.Deployment.Admin.Pages;
using Microsoft.Extensions.DependencyInjection;

namespace MelnoLia.Deployment.Admin.Tests;

[Collection("host")]
public class PlatformSettingsTests(HostFixture host)
{
    [Fact]
    public async Task Saving_enabled_modules_updates_the_domain_context_and_module_states_and_reset_reloads()
    {
        using var ctx = host.NewContext();
        var page = ctx.Render<PlatformSettings>();
        page.WaitForAssertion(() => Assert.Equal(11, page.FindAll(".module-card").Count));

        // Switches MelnoLia.Email.Admin on; saving then stores it as the only enabled module.
        await page.FindAll(".module-card").First(c => c.TextContent.Contains("MelnoLia.Email.Admin")).QuerySelector(".rz-switch")!.ClickAsync(new());
        await HostFixture.Button(page, "Save Changes").ClickAsync(new());

        var modules = host.App.Services.GetRequiredService<ModuleRegistry>().Modules;
        Assert.Equal(["MelnoLia.Email.Admin"], host.App.Services.GetRequiredService<DomainContext>().EnabledModuleIds);
        Assert.True(modules["MelnoLia.Email.Admin"].Enabled);
        // Modules left out of the saved list are disabled, while Deployment Admin stays enabled.
        Assert.False(modules["MelnoLia.Auth.Login"].Enabled);
        Assert.True(modules["Deployment Admin"].Enabled);

        // An unsaved edit, which Reset must replace with the stored "Platform Admin".
        await page.Find("input[name=displayName]").ChangeAsync(new() { Value = "Unsaved name" });
        await HostFixture.Button(page, "Reset").ClickAsync(new());
        page.WaitForAssertion(() => Assert.Equal("Platform Admin", page.Find("input[name=displayName]").GetAttribute("value")));
    }
}
