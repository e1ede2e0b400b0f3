// Stand-in for the tenant shop server's API that the module calls: it finds the tenant from the Host
// header, checks the internal service key, and stores into that domain's own database.
using System.Text.RegularExpressions;
using MelnoLia.AMS.Data;
using MelnoLia.AMS.Services;
using MelnoLia.Deployment.Admin.Services;
using Microsoft.EntityFrameworkCore;

namespace MelnoLia.AMS.Host;

public static class TenantApi
{
    public static void MapTenantApi(this WebApplication app)
    {
        var store = app.Services.GetRequiredService<HostStore>();
        var internalKey = app.Configuration["Auth:InternalServiceKey"];

        var tenant = app.MapGroup("/api").AddEndpointFilter(async (context, next) =>
        {
            var http = context.HttpContext;
            var domain = await store.ResolveDomainAsync(http.Request.Host.Value ?? "");
            if (domain == null)
                return Results.NotFound($"No domain has the hostname {http.Request.Host}");
            await using var db = HostStore.CreateTenantDbContext(domain.DatabaseProvider, domain.ConnectionString);
            http.Items[typeof(DomainInfo)] = domain;
            http.Items[typeof(TenantDbContext)] = db;
            return await next(context);
        });
        tenant.MapGet("/cache/domain-info", async (HttpContext http) =>
        {
            var domain = (DomainInfo)http.Items[typeof(DomainInfo)]!;
            return new
            {
                domainId = domain.Id, hostname = domain.Hostname, isTenantMode = true, hasCurrentDomain = true,
                connectionStringMasked = string.IsNullOrEmpty(domain.ConnectionString)
                    ? "(empty)" : Regex.Replace(domain.ConnectionString, "(Password|Pwd)=[^;]*", "$1=***", RegexOptions.IgnoreCase),
                databaseProvider = domain.DatabaseProvider,
                databaseStatus = new { isConfigured = !string.IsNullOrEmpty(domain.ConnectionString), isAccessible = await Db(http).Database.CanConnectAsync() }
            };
        });

        var api = tenant.MapGroup("").AddEndpointFilter(async (context, next) =>
            context.HttpContext.Request.Headers["X-Internal-Key"] == internalKey ? await next(context) : Results.Unauthorized());
        api.MapPost("/cache/invalidate-domains", () => Results.Ok());
        api.MapGet("/health/database-status", async (HttpContext http) =>
        {
            var db = Db(http);
            var canConnect = await db.Database.CanConnectAsync();
            var orderItemsExist = canConnect && await TryAsync(() => db.OrderItems.AnyAsync());
            return new DatabaseHealthStatus { CanConnect = canConnect, DatabaseExists = canConnect, OrderItemsExist = orderItemsExist };
        });
        api.MapPost("/health/repair-database", async (HttpContext http) =>
        {
            await Db(http).Database.EnsureCreatedAsync();
            return Results.Ok();
        });

        MapCreate<Category>(api, "categories", c => c.Id);
        MapCreate<Product>(api, "products", p => p.Id);
        MapCreate<Customer>(api, "customers", c => c.Id);
        MapCreate<Order>(api, "orders", o => o.Id);
        MapCreate<ProductReview>(api, "reviews", r => r.Id);
        MapCreate<DiscountCode>(api, "discounts", d => d.Id);
        MapCreate<ShippingMethod>(api, "shipping-methods", s => s.Id);

        api.MapDelete("/orders/bulk", async (HttpContext http) =>
        {
            var items = await Db(http).OrderItems.ExecuteDeleteAsync();
            var orders = await Db(http).Orders.ExecuteDeleteAsync();
            return new BulkDeleteResponse { Success = true, DeletedOrderItems = items, DeletedOrders = orders, TotalDeleted = items + orders };
        });
        MapBulkDelete<Customer>(api, "customers", (r, n) => r.DeletedCustomers = n);
        MapBulkDelete<Product>(api, "products", (r, n) => r.DeletedProducts = n);
        MapBulkDelete<Category>(api, "categories", (r, n) => r.DeletedCategories = n);
        MapBulkDelete<DiscountCode>(api, "discounts", (r, n) => r.DeletedDiscounts = n);
        MapBulkDelete<ShippingMethod>(api, "shipping", (r, n) => r.DeletedShippingMethods = n);
    }

    private static TenantDbContext Db(HttpContext http) => (TenantDbContext)http.Items[typeof(TenantDbContext)]!;

    private static async Task<bool> TryAsync(Func<Task<bool>> query)
    {
        try
        {
            await query();
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    private static void MapCreate<T>(RouteGroupBuilder api, string path, Func<T, string> id) where T : class =>
        api.MapPost($"/{path}", async (T body, HttpContext http) =>
        {
            if (string.IsNullOrEmpty(id(body)))
                return Results.BadRequest($"The {path} body has no id");
            var db = Db(http);
            db.Add(body);
            await db.SaveChangesAsync();
            return Results.Created($"/api/{path}/{id(body)}", body);
        });

    private static void MapBulkDelete<T>(RouteGroupBuilder api, string path, Action<BulkDeleteResponse, int> count) where T : class =>
        api.MapDelete($"/{path}/bulk", async (HttpContext http) =>
        {
            var deleted = await Db(http).Set<T>().ExecuteDeleteAsync();
            var response = new BulkDeleteResponse { Success = true, TotalDeleted = deleted };
            count(response, deleted);
            return response;
        });
}
