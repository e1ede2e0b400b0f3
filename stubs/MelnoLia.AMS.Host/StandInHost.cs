// Stand-in for the host platform: creates and initializes the module beside plain stand-in modules,
// registers the services its pages ask for, signs every request in as the SuperAdmin "admin", and
// serves the pages, the host's APIs and the tenant shops' APIs.
using System.Security.Claims;
using System.Text.Encodings.Web;
using MelnoLia.AMS.Host.Components;
using MelnoLia.AMS.Interfaces;
using MelnoLia.AMS.Models;
using MelnoLia.AMS.Services;
using MelnoLia.Auth.Core.Services;
using MelnoLia.Deployment.Admin;
using MelnoLia.Deployment.Admin.Extensions;
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.Options;
using Radzen;

namespace MelnoLia.AMS.Host;

public static class StandInHost
{
    public static async Task<WebApplication> BuildAsync(string[] args)
    {
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions
        {
            Args = args, ContentRootPath = AppContext.BaseDirectory, ApplicationName = typeof(StandInHost).Assembly.GetName().Name
        });
        var config = builder.Configuration;
        var adminUrl = config["Host:AdminUrl"]!;
        builder.WebHost.UseStaticWebAssets();
        builder.WebHost.UseUrls([adminUrl, .. config.GetSection("Host:TenantUrls").Get<string[]>() ?? []]);

        var module = new DeploymentAdminModule();
        var registry = new ModuleRegistry();
        registry.Modules[module.Name] = module;
        foreach (var name in config.GetSection("StandInModules").Get<string[]>() ?? [])
        {
            registry.Modules[name] = new StandInModule(name);
        }

        var services = builder.Services;
        services.AddRazorComponents().AddInteractiveServerComponents();
        services.AddRadzenComponents();
        services.AddHttpContextAccessor();
        services.AddDeploymentAdmin();
        services.AddHttpClient("LocalApi", c => c.BaseAddress = new Uri(adminUrl));
        services.AddHttpClient("AuthServer", c => c.BaseAddress = new Uri(adminUrl));
        services.AddSingleton(registry);
        services.AddSingleton<DomainContext>();
        services.AddSingleton<ModuleStateSynchronizationService>();
        services.AddSingleton<HostStore>();
        services.AddSingleton<IDomainService>(sp => sp.GetRequiredService<HostStore>());
        services.AddScoped<CircuitAuthTokenHolder>();
        services.AddSingleton<ISilverAuthenticationStateProvider, NoTokenProvider>();
        services.AddAuthentication(StandInSignIn.Scheme).AddScheme<AuthenticationSchemeOptions, StandInSignIn>(StandInSignIn.Scheme, null);
        services.AddAuthorization();
        services.AddCascadingAuthenticationState();

        var app = builder.Build();
        await module.InitializeAsync(new ModuleContext { LoggerFactory = app.Services.GetRequiredService<ILoggerFactory>() });

        app.UseAuthentication();
        app.UseAuthorization();
        app.UseAntiforgery();
        app.MapStaticAssets();
        app.MapGet("/", () => Results.Redirect("/admin/deployment"));
        app.MapHostApi();
        app.MapTenantApi();
        app.MapRazorComponents<App>()
            .AddInteractiveServerRenderMode()
            .AddAdditionalAssemblies(typeof(DeploymentAdminModule).Assembly);
        return app;
    }

    /// <summary>A module the host has loaded but whose code is not here: it only has a name.</summary>
    private class StandInModule(string name) : IAppModule
    {
        public string Name => name;
        public Version Version => new(1, 0, 0);
        public string Description => $"Stand-in for the {name} module";
        public bool Enabled { get; set; } = true;
        public string Icon => "extension";
        public List<string> Dependencies { get; } = [];
        public List<ModuleEndPoint> EndPoints { get; } = [];
        public List<ModuleWidget> Widgets { get; } = [];
        public IModuleSearchProvider? SearchProvider => null;
        public IModuleTest? Tests => null;
        public bool IsPlatformAdminOnly => false;
        public Task InitializeAsync(ModuleContext context) => Task.CompletedTask;
        public Task DisposeAsync() => Task.CompletedTask;
    }

    /// <summary>The stand-in sign-in hands out no access token.</summary>
    private class NoTokenProvider : ISilverAuthenticationStateProvider
    {
        public Task<string?> GetAccessTokenAsync() => Task.FromResult<string?>(null);
    }

    /// <summary>Stand-in sign-in: every request is the user "admin" in the role SuperAdmin.</summary>
    private class StandInSignIn(IOptionsMonitor<AuthenticationSchemeOptions> options, ILoggerFactory logger, UrlEncoder encoder)
        : AuthenticationHandler<AuthenticationSchemeOptions>(options, logger, encoder)
    {
        public const string Scheme = "StandIn";

        protected override Task<AuthenticateResult> HandleAuthenticateAsync()
        {
            var identity = new ClaimsIdentity(
                [new Claim(ClaimTypes.Name, "admin"), new Claim(ClaimTypes.NameIdentifier, "admin"), new Claim(ClaimTypes.Role, "SuperAdmin")],
                Scheme);
            return Task.FromResult(AuthenticateResult.Success(new AuthenticationTicket(new ClaimsPrincipal(identity), Scheme)));
        }
    }
}
