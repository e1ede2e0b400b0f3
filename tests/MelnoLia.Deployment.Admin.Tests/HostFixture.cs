/*
 * Starts one web host for every test class in the "host" collection, listening on a fixed admin
 * URL and seven tenant URLs, and gives bUnit contexts the services of that running host.
 * NewContext copies chosen singletons out of the host's provider into each new BunitContext. A
 * page rendered in a test therefore changes the same store, domain context and module registry
 * that the test later reads through Store or App.Services. Tests take tenant hostnames from
 * NextTenant so that no two share a port, and register domains through AddDomain, which gives each
 * domain a new database file. Confirm, Button and LastNotice drive Radzen dialogs, buttons and
 * notifications.
 */
using System.Security.Claims;
using Bunit;
using MelnoLia.AMS.Host;
using MelnoLia.AMS.Services;
using MelnoLia.Auth.Core.Services;
using MelnoLia.Deployment.Admin.Services;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Radzen;
using Radzen.Blazor;

namespace MelnoLia.Deployment.Admin.Tests;

/// <summary>The stand-in host, started once on loopback test ports, and bUnit contexts that give the
/// pages the host's own services.</summary>
public sealed class HostFixture : IAsyncLifetime
{
    public const string AdminUrl = "http://localhost:5290";
    /// <summary>
    /// The host serves these ports in this order, and NextTenant hands them out in the same order,
    /// so a fixture supports seven NextTenant calls; an eighth would index past the array and
    /// throw.
    /// </summary>
    private static readonly int[] TenantPorts = [5291, 5292, 5293, 5294, 5295, 5296, 5300];
    /// <summary>
    /// Shared by every test class in the collection; Interlocked keeps the count right if two calls
    /// overlap.
    /// </summary>
    private int _tenantsHandedOut;

    public WebApplication App { get; private set; } = default!;
    public HostStore Store => App.Services.GetRequiredService<HostStore>();
    /// <summary>
    /// Each read resolves from a newly created scope, so a scoped registration gives a different
    /// instance on each access.
    /// </summary>
    public ITestDataService TestDataService => App.Services.CreateScope().ServiceProvider.GetRequiredService<ITestDataService>();

    public async Task InitializeAsync()
    {
        App = await StandInHost.BuildAsync([$"--Host:AdminUrl={AdminUrl}", "--Logging:LogLevel:Default=Warning",
            .. TenantPorts.Select((port, i) => $"--Host:TenantUrls:{i}=http://localhost:{port}")]);
        await App.StartAsync();
    }

    public async Task DisposeAsync() => await App.DisposeAsync();

    public BunitContext NewContext()
    {
        // Static, so this timeout applies to every context, not only this one.
        BunitContext.DefaultWaitTimeout = TimeSpan.FromSeconds(10);
        var ctx = new BunitContext();
        // Loose mode makes JS calls that no test has set up return defaults instead of failing the
        // render.
        ctx.JSInterop.Mode = JSRuntimeMode.Loose;
        foreach (var type in new[] { typeof(HostStore), typeof(IDomainService), typeof(ModuleRegistry), typeof(DomainContext),
                     typeof(ModuleStateSynchronizationService), typeof(ISilverAuthenticationStateProvider), typeof(IHttpClientFactory), typeof(IConfiguration) })
        {
            // Registers the host's own instances, so state a page changes is the state the tests
            // assert on through the host.
            ctx.Services.AddSingleton(type, App.Services.GetRequiredService(type));
        }
        ctx.Services.AddSingleton(TestDataService);
        ctx.Services.AddRadzenComponents();
        ctx.Services.AddScoped<CircuitAuthTokenHolder>();
        // Gives pages a request whose scheme is http and whose host is "localhost:5290", the
        // authority of AdminUrl.
        ctx.Services.AddSingleton<IHttpContextAccessor>(new HttpContextAccessor
        {
            HttpContext = new DefaultHttpContext { Request = { Scheme = "http", Host = new HostString(new Uri(AdminUrl).Authority) } }
        });
        // Every page renders as the signed-in user "admin" with the SuperAdmin role.
        var auth = ctx.AddAuthorization();
        auth.SetAuthorized("admin");
        auth.SetRoles("SuperAdmin");
        auth.SetClaims(new Claim(ClaimTypes.NameIdentifier, "admin"));
        return ctx;
    }

    /// <summary>A tenant hostname that the host serves and that no other test uses.</summary>
    public string NextTenant() => $"localhost:{TenantPorts[Interlocked.Increment(ref _tenantsHandedOut) - 1]}";

    /// <summary>
    /// Creates data/tests under the test output folder if it is missing, and names each database
    /// with a new GUID so that domains never share a file.
    /// </summary>
    public DomainInfo AddDomain(string hostname, params string[] moduleIds) => Store.Add(new DomainInfo
    {
        Id = Guid.NewGuid().ToString("N"), Hostname = hostname, DisplayName = hostname, EnabledModuleIds = moduleIds.ToList(),
        ConnectionString = $"Data Source={Path.Combine(Directory.CreateDirectory(Path.Combine(AppContext.BaseDirectory, "data", "tests")).FullName, $"{Guid.NewGuid():N}.db")}"
    });

    /// <summary>Answers the confirm dialog that a page opened with the button of the given text.</summary>
    public static void Confirm(IRenderedComponent<RadzenDialog> dialogs, string button)
    {
        // Dialogs open asynchronously, so the test first waits until the named button has
        // rendered.
        dialogs.WaitForAssertion(() => Assert.Contains(dialogs.FindAll("button"), b => b.TextContent.Trim() == button));
        // The click runs through InvokeAsync on the renderer's dispatcher, and Wait blocks until
        // the click handler has finished.
        dialogs.InvokeAsync(() => dialogs.FindAll("button").First(b => b.TextContent.Trim() == button).Click()).Wait();
    }

    /// <summary>The Radzen button whose text is the given one.</summary>
    public static AngleSharp.Dom.IElement Button(IRenderedComponent<Microsoft.AspNetCore.Components.IComponent> cut, string text) =>
        cut.FindAll("button").First(b => b.QuerySelector(".rz-button-text")?.TextContent == text);

    public static string LastNotice(BunitContext ctx)
    {
        // Last throws when no notification has been shown.
        var message = ctx.Services.GetRequiredService<NotificationService>().Messages.Last();
        return $"{message.Summary}: {message.Detail}";
    }
}

/// <summary>
/// Test classes marked [Collection("host")] share one HostFixture, so the host starts only once,
/// and xUnit does not run those classes in parallel with each other.
/// </summary>
[CollectionDefinition("host")]
public class HostCollection : ICollectionFixture<HostFixture>;
