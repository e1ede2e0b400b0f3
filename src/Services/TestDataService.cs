/*
 * Seeds, resets and reports test data for tenant storefront domains. It finds each tenant through
 * the domain service and writes or bulk-deletes its data through the tenant's HTTP API.
 * SeedTestDataAsync resolves the domain, builds an authenticated client, checks and if needed
 * repairs the tenant database, generates entities with the factory, posts them in dependency
 * order, and records a fully successful run in a process-wide static status cache. ResetDataAsync
 * calls bulk-delete endpoints per requested type and may reseed through SeedTestDataAsync, and
 * QuickDeployAsync creates or updates a domain and then seeds it. Status and count queries read
 * that cache or open a tenant DbContext directly from the domain's stored connection string.
 */
namespace MelnoLia.Deployment.Admin.Services;

using System.Diagnostics;
using System.Net.Http.Json;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using MelnoLia.AMS.Data;
using MelnoLia.AMS.Services;
using MelnoLia.Deployment.Admin.Models;

/// <summary>
/// Health status from tenant API
/// </summary>
public partial class DatabaseHealthStatus
{
    /// <summary>
    /// Filled by case-insensitive deserialization of the tenant's database-status JSON; a flag
    /// absent from the JSON stays false.
    /// </summary>
    public bool DatabaseExists { get; set; }
    public bool ProductImagesExist { get; set; }
    public bool ProductVariantsExist { get; set; }
    /// <summary>
    /// Starts as an empty list, so a response that omits this property deserializes with an empty
    /// list rather than null; an explicit JSON null still replaces it.
    /// </summary>
    public List<string> MissingColumns { get; set; } = new();
}

/// <summary>
/// Service for managing test data in Commerce Server tenant databases.
/// Communicates via HTTP API to tenant hosts for actual data creation.
/// </summary>
public class TestDataService : ITestDataService
{
    private readonly IDomainService _domainService;
    private readonly ITestDataFactory _dataFactory;
    /// <summary>
    /// Each seed or reset call asks this factory for a new client and sets base address, timeout
    /// and headers on that client only, so these settings do not carry between calls or tenants.
    /// </summary>
    private readonly IHttpClientFactory _httpClientFactory;
    /// <summary>
    /// Read on every seed and reset for Auth:InternalServiceKey; a missing key throws inside the
    /// try block, and the operation returns a failed result before any request is sent.
    /// </summary>
    private readonly IConfiguration _configuration;
    private readonly ILogger<TestDataService> _logger;

    public TestDataService(
        IDomainService domainService,
        ITestDataFactory dataFactory,
        IHttpClientFactory httpClientFactory,
        IConfiguration configuration,
        ILogger<TestDataService> logger)
    {
        _domainService = domainService;
        _dataFactory = dataFactory;
        _httpClientFactory = httpClientFactory;
        _configuration = configuration;
        _logger = logger;
    }

    /// <summary>
    /// Profiles come from the static TestDataProfiles list; ResetDataAsync and QuickDeployAsync
    /// look up profile ids here by exact, case-sensitive match.
    /// </summary>
    public IReadOnlyList<TestDataProfile> GetAvailableProfiles() => TestDataProfiles.All;

    /// <summary>
    /// Returns the same static bundle list that GetBundlesForModules checks enabled modules
    /// against.
    /// </summary>
    public IReadOnlyList<ModuleBundle> GetAvailableBundles() => ModuleBundles.All;

    /// <summary>
    /// Generates a full data set from the profile and writes it to one tenant over HTTP. It returns
    /// a failed result rather than throwing for an unknown domain, a failed repair, any rejected
    /// entity or any exception. Only a run where every POST succeeds updates the status cache, so a
    /// partial seed leaves HasBeenSeeded and the cached counts as they were.
    /// </summary>
    public async Task<SeedingResult> SeedTestDataAsync(
        string domainId,
        TestDataProfile profile,
        CancellationToken ct = default)
    {
        // Timing covers the whole run, including health check, repair and every POST; it is
        // stopped just before the cache update, so the recorded and returned durations match.
        var stopwatch = Stopwatch.StartNew();
        // Keys are added only for types actually generated, so a profile with orders disabled has
        // no Orders key at all rather than Orders=0.
        var entitiesCreated = new Dictionary<string, int>();

        try
        {
            var domain = await _domainService.GetDomainByIdAsync(domainId);
            if (domain == null)
            {
                return SeedingResult.Failed($"Domain not found: {domainId}");
            }

            _logger.LogInformation(
                "Starting test data seed for domain {DomainId} using profile {ProfileId}",
                domainId, profile.Id);

            // Create HTTP client for tenant API
            var httpClient = _httpClientFactory.CreateClient();
            var scheme = IsLocalTenant(domain.Hostname) ? "http" : "https";
            var baseUrl = $"{scheme}://{domain.Hostname}";
            httpClient.BaseAddress = new Uri(baseUrl);
            // The 60-second limit applies to each request. A request that exceeds it throws a
            // cancellation exception, which is not an HttpRequestException, so even during the
            // health check it reaches the outer catch and fails the seed.
            httpClient.Timeout = TimeSpan.FromSeconds(60);

            // Add internal service authentication - MUST come from configuration.
            var internalKey = _configuration["Auth:InternalServiceKey"]
                ?? throw new InvalidOperationException(
                    "Auth:InternalServiceKey is not configured — refusing to call internal API with a placeholder key.");
            // These four headers go on every request this client sends, health check and repair
            // included, so each call reaches the tenant with the internal key and the fixed admin
            // roles.
            httpClient.DefaultRequestHeaders.Add("X-Internal-Key", internalKey);
            httpClient.DefaultRequestHeaders.Add("X-User-Id", "test-data-service");
            httpClient.DefaultRequestHeaders.Add("X-Username", "TestDataService");
            httpClient.DefaultRequestHeaders.Add("X-User-Roles", "Admin,SuperAdmin");

            // Check database health and auto-repair if needed
            _logger.LogInformation("Checking Commerce Server database health at {BaseUrl}", baseUrl);
            // The health check is best effort: an unreachable endpoint or a non-success status
            // lets the seed go on, and only a failed repair or tables still missing after it stop
            // the run.
            try
            {
                var healthResponse = await httpClient.GetAsync("/api/health/database-status", ct);
                if (healthResponse.IsSuccessStatusCode)
                {
                    var healthJson = await healthResponse.Content.ReadAsStringAsync(ct);
                    // Names are matched case-insensitively, so a camelCase JSON body maps onto the
                    // PascalCase properties. A body of JSON null yields null, in which case
                    // neither branch below runs and the seed proceeds without logging a health
                    // result.
                    var health = System.Text.Json.JsonSerializer.Deserialize<DatabaseHealthStatus>(healthJson,
                        new System.Text.Json.JsonSerializerOptions { PropertyNameCaseInsensitive = true });

                    // OrderItemsExist is the one flag consulted to decide whether the tables are
                    // present; the other flags and MissingColumns do not enter this decision.
                    if (health != null && !health.OrderItemsExist)
                    {
                        _logger.LogWarning(
                            "Commerce Server database tables missing for domain {DomainId}. Attempting repair...",
                            domainId);

                        // The repair endpoint is posted with no body; on failure its response text
                        // is passed back in the failure message so the caller sees the tenant's
                        // reason.
                        var repairResponse = await httpClient.PostAsync("/api/health/repair-database", null, ct);
                        if (!repairResponse.IsSuccessStatusCode)
                        {
                            var repairError = await repairResponse.Content.ReadAsStringAsync(ct);
                            _logger.LogError("Database repair failed: {Error}", repairError);
                            return SeedingResult.Failed($"Commerce Server database repair failed: {repairError}");
                        }

                        // Re-check health after repair
                        healthResponse = await httpClient.GetAsync("/api/health/database-status", ct);
                        // If the re-check itself returns a non-success status, no second verdict
                        // is read and the code continues on to the seed.
                        if (healthResponse.IsSuccessStatusCode)
                        {
                            healthJson = await healthResponse.Content.ReadAsStringAsync(ct);
                            health = System.Text.Json.JsonSerializer.Deserialize<DatabaseHealthStatus>(healthJson,
                                new System.Text.Json.JsonSerializerOptions { PropertyNameCaseInsensitive = true });

                            if (health != null && !health.OrderItemsExist)
                            {
                                return SeedingResult.Failed(
                                    "Commerce Server database tables still missing after repair attempt");
                            }
                        }

                        _logger.LogInformation("Database repair successful, proceeding with seed");
                    }
                    else if (health != null && health.OrderItemsExist)
                    {
                        _logger.LogInformation("Commerce Server database is healthy, proceeding with seed");
                    }
                }
                else
                {
                    _logger.LogWarning(
                        "Health check endpoint returned {StatusCode}. Proceeding with seed anyway...",
                        healthResponse.StatusCode);
                }
            }
            catch (HttpRequestException ex)
            {
                // Only HttpRequestException is absorbed here, such as a refused connection or a
                // name that does not resolve; a malformed JSON body throws JsonException, which
                // reaches the outer catch and fails the seed.
                _logger.LogWarning(ex,
                    "Could not reach Commerce Server health endpoint. Proceeding with seed...");
            }

            // Initialize faker with optional seed from profile
            if (profile.RandomSeed.HasValue)
            {
                // SetSeed is called only when the profile sets a seed; with none, the factory is
                // used in whatever state it already has.
                _dataFactory.SetSeed(profile.RandomSeed.Value);
            }

            // Generate entities based on profile
            var categories = _dataFactory.GenerateCategories(profile.CoreEntities.CategoryCount).ToList();
            // Counts record how many entities were generated, not how many the tenant accepted. A
            // rejected POST is logged, and any rejection fails the seed once all are sent.
            entitiesCreated["Categories"] = categories.Count;

            // Products are generated after categories because they take the category ids, and
            // orders and reviews below take customer and product ids, so this generation order
            // must hold for those references to point at generated records.
            var products = _dataFactory.GenerateProducts(
                profile.CoreEntities.ProductCount,
                categories.Select(c => c.Id),
                profile.CoreEntities.IncludeProductImages).ToList();
            entitiesCreated["Products"] = products.Count;

            var users = _dataFactory.GenerateUsers(profile.CoreEntities.UserCount, profile.CoreEntities.IncludeSuperAdmin).ToList();
            entitiesCreated["Users"] = users.Count;

            var customers = _dataFactory.GenerateCustomers(profile.CoreEntities.CustomerCount).ToList();
            entitiesCreated["Customers"] = customers.Count;

            // Optional entities
            var orders = new List<GeneratedOrder>();
            var reviews = new List<GeneratedReview>();
            var discounts = new List<GeneratedDiscount>();

            // Each optional list starts empty, so a disabled type adds no key to the counts, and
            // its posting loop below is skipped by the same Enabled flag.
            if (profile.OptionalEntities.Orders.Enabled)
            {
                // Order generation draws on the customer and product ids produced above; with zero
                // customers or products the factory receives empty sequences.
                orders = _dataFactory.GenerateOrders(
                    profile.OptionalEntities.Orders.Count,
                    customers.Select(c => c.Id),
                    products.Select(p => p.Id)).ToList();
                entitiesCreated["Orders"] = orders.Count;
            }

            if (profile.OptionalEntities.Reviews.Enabled)
            {
                reviews = _dataFactory.GenerateReviews(
                    profile.OptionalEntities.Reviews.Count,
                    products.Select(p => p.Id),
                    customers.Select(c => c.Id)).ToList();
                entitiesCreated["Reviews"] = reviews.Count;
            }

            if (profile.OptionalEntities.Discounts.Enabled)
            {
                discounts = _dataFactory.GenerateDiscounts(profile.OptionalEntities.Discounts.Count).ToList();
                entitiesCreated["Discounts"] = discounts.Count;
            }

            // Generate shipping methods
            var shipping = new List<GeneratedShippingMethod>();
            if (profile.OptionalEntities.Shipping.Enabled)
            {
                shipping = _dataFactory.GenerateShippingMethods(
                    profile.OptionalEntities.Shipping.Count).ToList();
                entitiesCreated["ShippingMethods"] = shipping.Count;
            }

            // Send to tenant API - THIS IS THE CRITICAL STEP
            _logger.LogInformation(
                "Seeding data via tenant API at {BaseUrl}",
                baseUrl);

            // Counts every non-success response across all entity types. A failed POST does not
            // stop the loops, so every generated entity is attempted before this total decides the
            // result.
            var rejected = 0;

            // Seed categories
            _logger.LogInformation("Seeding {Count} categories...", categories.Count);
            // Categories are posted before products, so a product's categoryId can refer to a
            // category the tenant already stores; customers likewise precede the orders and
            // reviews that point at them.
            foreach (var category in categories)
            {
                // Anonymous objects are serialized with the web defaults of PostAsJsonAsync, so
                // property names go out in camelCase; the generated Id is sent so that later
                // references match.
                var createRequest = new
                {
                    id = category.Id,
                    name = category.Name,
                    slug = category.Slug,
                    description = category.Description,
                    parentId = category.ParentId,
                    sortOrder = category.SortOrder,
                    isActive = category.IsActive
                };
                // Each entity is a separate request sent in sequence; a thrown exception,
                // cancellation included, ends the whole seed through the outer catch, even though
                // earlier entities may already be stored.
                var response = await httpClient.PostAsJsonAsync("/api/categories", createRequest, ct);
                if (!response.IsSuccessStatusCode)
                {
                    var error = await response.Content.ReadAsStringAsync(ct);
                    _logger.LogWarning("Failed to create category {Name}: {Error}", category.Name, error);
                    rejected++;
                }
            }

            // Seed products
            _logger.LogInformation("Seeding {Count} products...", products.Count);
            foreach (var product in products)
            {
                // categoryId takes only the first of the product's category ids and imageUrl only
                // the first image, each the default value when its list is empty, while imageUrls
                // carries the full list.
                var createRequest = new
                {
                    id = product.Id,
                    name = product.Name,
                    slug = product.Slug,
                    sku = product.Sku,
                    description = product.Description,
                    price = product.Price,
                    compareAtPrice = product.CompareAtPrice,
                    stockQuantity = product.StockQuantity,
                    trackInventory = product.TrackInventory,
                    isActive = product.IsActive,
                    categoryId = product.CategoryIds.FirstOrDefault(),
                    imageUrl = product.ImageUrls.FirstOrDefault(),
                    imageUrls = product.ImageUrls
                };
                var response = await httpClient.PostAsJsonAsync("/api/products", createRequest, ct);
                if (!response.IsSuccessStatusCode)
                {
                    var error = await response.Content.ReadAsStringAsync(ct);
                    _logger.LogWarning("Failed to create product {Name}: {Error}", product.Name, error);
                    rejected++;
                }
            }

            // Seed customers
            _logger.LogInformation("Seeding {Count} customers...", customers.Count);
            foreach (var customer in customers)
            {
                var createRequest = new
                {
                    id = customer.Id,
                    email = customer.Email,
                    firstName = customer.FirstName,
                    lastName = customer.LastName,
                    phone = customer.Phone
                };
                var response = await httpClient.PostAsJsonAsync("/api/customers", createRequest, ct);
                if (!response.IsSuccessStatusCode)
                {
                    var error = await response.Content.ReadAsStringAsync(ct);
                    _logger.LogWarning("Failed to create customer {Email}: {Error}", customer.Email, error);
                    rejected++;
                }
            }

            // Seed orders with items
            if (profile.OptionalEntities.Orders.Enabled)
            {
                _logger.LogInformation("Seeding {Count} orders...", orders.Count);
                foreach (var order in orders)
                {
                    // Find customer name for the order
                    var customer = customers.FirstOrDefault(c => c.Id == order.CustomerId);
                    // These PascalCase names still go out in camelCase under the web serializer
                    // defaults. CustomerName is built from the matching generated customer, so
                    // first name A and last name B give "A B"; with no match it is null, as are
                    // the address fields when the order has no shipping address.
                    var createRequest = new
                    {
                        Id = order.Id,
                        OrderNumber = order.OrderNumber,
                        CustomerId = order.CustomerId,
                        Status = order.Status,
                        Subtotal = order.Subtotal,
                        Tax = order.Tax,
                        ShippingCost = order.ShippingCost,
                        Total = order.Total,
                        CustomerName = customer != null ? $"{customer.FirstName} {customer.LastName}" : null,
                        ShippingAddress = order.ShippingAddress?.Line1,
                        ShippingCity = order.ShippingAddress?.City,
                        ShippingPostalCode = order.ShippingAddress?.PostalCode,
                        ShippingCountry = order.ShippingAddress?.Country,
                        Items = order.Items.Select(item => new
                        {
                            ProductId = item.ProductId,
                            ProductName = item.ProductName,
                            Quantity = item.Quantity,
                            UnitPrice = item.UnitPrice,
                            Total = item.Total
                        }).ToList()
                    };
                    var response = await httpClient.PostAsJsonAsync("/api/orders", createRequest, ct);
                    if (!response.IsSuccessStatusCode)
                    {
                        var error = await response.Content.ReadAsStringAsync(ct);
                        _logger.LogWarning("Failed to create order {OrderNumber}: {Error}", order.OrderNumber, error);
                        rejected++;
                    }
                }
            }

            // Seed reviews
            if (profile.OptionalEntities.Reviews.Enabled)
            {
                _logger.LogInformation("Seeding {Count} reviews...", reviews.Count);
                foreach (var review in reviews)
                {
                    // Reviews carry product and customer ids from the generated sets, so they are
                    // posted after both.
                    var createRequest = new
                    {
                        id = review.Id,
                        productId = review.ProductId,
                        customerId = review.CustomerId,
                        rating = review.Rating,
                        title = review.Title,
                        content = review.Content,
                        isApproved = review.IsApproved
                    };
                    var response = await httpClient.PostAsJsonAsync("/api/reviews", createRequest, ct);
                    if (!response.IsSuccessStatusCode)
                    {
                        var error = await response.Content.ReadAsStringAsync(ct);
                        _logger.LogWarning("Failed to create review for product {ProductId}: {Error}", review.ProductId, error);
                        rejected++;
                    }
                }
            }

            // Seed discounts
            if (profile.OptionalEntities.Discounts.Enabled)
            {
                _logger.LogInformation("Seeding {Count} discounts...", discounts.Count);
                foreach (var discount in discounts)
                {
                    // The description is derived from type and value: a Percentage discount of 15
                    // gives "Percentage: 15%", while any other type, such as FixedAmount with 10,
                    // gives "FixedAmount: 10 off". The type comparison is exact and
                    // case-sensitive.
                    var createRequest = new
                    {
                        id = discount.Id,
                        code = discount.Code,
                        description = $"{discount.Type}: {discount.Value}{(discount.Type == "Percentage" ? "%" : " off")}",
                        type = discount.Type,
                        value = discount.Value,
                        minimumOrderAmount = discount.MinimumOrderAmount,
                        maxUses = discount.MaxUses,
                        usedCount = discount.UsedCount,
                        isActive = discount.IsActive,
                        startsAt = discount.StartsAt,
                        expiresAt = discount.ExpiresAt
                    };
                    var response = await httpClient.PostAsJsonAsync("/api/discounts", createRequest, ct);
                    if (!response.IsSuccessStatusCode)
                    {
                        var error = await response.Content.ReadAsStringAsync(ct);
                        _logger.LogWarning("Failed to create discount {Code}: {Error}", discount.Code, error);
                        rejected++;
                    }
                }
            }

            // Seed shipping methods
            if (profile.OptionalEntities.Shipping.Enabled)
            {
                _logger.LogInformation("Seeding {Count} shipping methods...", shipping.Count);
                foreach (var method in shipping)
                {
                    // estimatedDeliveryTime becomes a text range only when both day bounds are
                    // set, so 3 and 5 give "3-5 business days"; if either bound is missing it is
                    // sent as null.
                    var createRequest = new
                    {
                        id = method.Id,
                        name = method.Name,
                        description = method.Description,
                        price = method.Price,
                        estimatedDeliveryTime = method.EstimatedDaysMin.HasValue && method.EstimatedDaysMax.HasValue
                            ? $"{method.EstimatedDaysMin}-{method.EstimatedDaysMax} business days"
                            : null,
                        isActive = method.IsActive,
                        sortOrder = method.SortOrder
                    };
                    var response = await httpClient.PostAsJsonAsync("/api/shipping-methods", createRequest, ct);
                    if (!response.IsSuccessStatusCode)
                    {
                        var error = await response.Content.ReadAsStringAsync(ct);
                        _logger.LogWarning("Failed to create shipping method {Name}: {Error}", method.Name, error);
                        rejected++;
                    }
                }
            }

            // A single rejection is enough to fail the seed once all posts are sent. Entities the
            // tenant did accept stay in its database, and the status cache is not updated.
            if (rejected > 0)
            {
                return SeedingResult.Failed($"The tenant rejected {rejected} of the generated entities");
            }

            _logger.LogInformation(
                "Test data persisted to tenant database for domain {DomainId}. Entities: {Entities}",
                domainId,
                string.Join(", ", entitiesCreated.Select(e => $"{e.Key}={e.Value}")));

            stopwatch.Stop();
            // Reached only after every POST succeeded, so success is passed as true here and the
            // cached counts are the generated counts.
            UpdateSeedingStatus(domainId, profile.Id, entitiesCreated, stopwatch.Elapsed, true);

            var result = SeedingResult.Succeeded(entitiesCreated, stopwatch.Elapsed, profile.Id);

            // The logged total sums every generated count, so 5 categories, 20 products and 10
            // customers contribute 35, plus users and any enabled optional types.
            _logger.LogInformation(
                "Test data seed completed for domain {DomainId} in {Duration}ms. Created: {Total} entities",
                domainId,
                stopwatch.ElapsedMilliseconds,
                entitiesCreated.Values.Sum());

            return result;
        }
        catch (Exception ex)
        {
            // Any exception from lookup, configuration, HTTP or generation lands here; its message
            // becomes the failure text and the cache is left unchanged.
            stopwatch.Stop();
            _logger.LogError(ex, "Failed to seed test data for domain {DomainId}", domainId);
            return SeedingResult.Failed(ex.Message);
        }
    }

    /// <summary>
    /// Deletes tenant data by calling a bulk-delete endpoint once per requested type, in the order
    /// given, and can reseed afterwards through SeedTestDataAsync. Returned counts come from the
    /// tenant's responses. A type requested twice is deleted twice, and its later count replaces
    /// the earlier one in the dictionary.
    /// </summary>
    public async Task<ResetResult> ResetDataAsync(
        string domainId,
        DataResetRequest request,
        CancellationToken ct = default)
    {
        var stopwatch = Stopwatch.StartNew();
        // Holds one key per requested type; types with no bulk endpoint are recorded as 0 without
        // any request being made.
        var entitiesDeleted = new Dictionary<string, int>();

        try
        {
            var domain = await _domainService.GetDomainByIdAsync(domainId);
            if (domain == null)
            {
                return ResetResult.Failed($"Domain not found: {domainId}");
            }

            _logger.LogInformation(
                "Starting data reset for domain {DomainId}. Entity types: {Types}",
                domainId,
                string.Join(", ", request.EntityTypes));

            // Create HTTP client for tenant API
            var httpClient = _httpClientFactory.CreateClient();
            // This client serves only the deletes; a reseed builds its own client inside
            // SeedTestDataAsync.
            var scheme = IsLocalTenant(domain.Hostname) ? "http" : "https";
            var baseUrl = $"{scheme}://{domain.Hostname}";
            httpClient.BaseAddress = new Uri(baseUrl);
            httpClient.Timeout = TimeSpan.FromSeconds(60);

            // Add internal service authentication — MUST come from configuration.
            var internalKey = _configuration["Auth:InternalServiceKey"]
                ?? throw new InvalidOperationException(
                    "Auth:InternalServiceKey is not configured — refusing to call internal API with a placeholder key.");
            httpClient.DefaultRequestHeaders.Add("X-Internal-Key", internalKey);
            httpClient.DefaultRequestHeaders.Add("X-User-Id", "test-data-service");
            httpClient.DefaultRequestHeaders.Add("X-Username", "TestDataService");
            httpClient.DefaultRequestHeaders.Add("X-User-Roles", "Admin,SuperAdmin");

            // Use bulk delete API endpoints for efficient cleanup
            foreach (var entityType in request.EntityTypes)
            {
                // All deletes orders first, then customers, products and categories, then
                // discounts and shipping methods. Requesting All together with a single type
                // repeats that type's delete, and the second count overwrites the first.
                switch (entityType)
                {
                    case ResetableEntityType.All:
                        entitiesDeleted["Orders"] = await BulkDeleteViaApiAsync(
                            httpClient, "/api/orders/bulk", ct);
                        entitiesDeleted["Customers"] = await BulkDeleteViaApiAsync(
                            httpClient, "/api/customers/bulk", ct);
                        entitiesDeleted["Products"] = await BulkDeleteViaApiAsync(
                            httpClient, "/api/products/bulk", ct);
                        entitiesDeleted["Categories"] = await BulkDeleteViaApiAsync(
                            httpClient, "/api/categories/bulk", ct);
                        entitiesDeleted["Discounts"] = await BulkDeleteViaApiAsync(
                            httpClient, "/api/discounts/bulk", ct);
                        entitiesDeleted["ShippingMethods"] = await BulkDeleteViaApiAsync(
                            httpClient, "/api/shipping/bulk", ct);
                        break;

                    case ResetableEntityType.Orders:
                        entitiesDeleted["Orders"] = await BulkDeleteViaApiAsync(
                            httpClient, "/api/orders/bulk", ct);
                        break;

                    // Reviews, Transactions, Sessions, Inventory and Users make no call to the
                    // tenant; each is reported as 0 deleted and nothing changes for them.
                    case ResetableEntityType.Reviews:
                        entitiesDeleted["Reviews"] = 0;
                        break;

                    case ResetableEntityType.Transactions:
                        entitiesDeleted["Transactions"] = 0;
                        break;

                    case ResetableEntityType.Sessions:
                        entitiesDeleted["Sessions"] = 0;
                        break;

                    case ResetableEntityType.Customers:
                        entitiesDeleted["Customers"] = await BulkDeleteViaApiAsync(
                            httpClient, "/api/customers/bulk", ct);
                        break;

                    case ResetableEntityType.Products:
                        entitiesDeleted["Products"] = await BulkDeleteViaApiAsync(
                            httpClient, "/api/products/bulk", ct);
                        break;

                    case ResetableEntityType.Categories:
                        entitiesDeleted["Categories"] = await BulkDeleteViaApiAsync(
                            httpClient, "/api/categories/bulk", ct);
                        break;

                    case ResetableEntityType.Discounts:
                        entitiesDeleted["Discounts"] = await BulkDeleteViaApiAsync(
                            httpClient, "/api/discounts/bulk", ct);
                        break;

                    case ResetableEntityType.Inventory:
                        entitiesDeleted["Inventory"] = 0;
                        break;

                    case ResetableEntityType.Users:
                        entitiesDeleted["Users"] = 0;
                        break;
                }
            }

            _logger.LogInformation(
                "Data reset completed for domain {DomainId}. Deleted: {Entities}",
                domainId,
                string.Join(", ", entitiesDeleted.Select(e => $"{e.Key}={e.Value}")));

            // Reseed if requested
            stopwatch.Stop();

            // A reseed happens only when the flag is set and the profile id matches a known
            // profile; an unknown id is skipped silently. A failed reseed fails the reset.
            if (request.ReseedAfterReset && !string.IsNullOrEmpty(request.ReseedProfileId))
            {
                // The stopwatch was stopped before this point, so the reported reset duration
                // excludes any reseed. The profile lookup is exact and case-sensitive.
                var profile = GetAvailableProfiles()
                    .FirstOrDefault(p => p.Id == request.ReseedProfileId);
                if (profile != null)
                {
                    var reseed = await SeedTestDataAsync(domainId, profile, ct);
                    // On a failed reseed the deletion counts are not returned; the result carries
                    // only the seed's error text.
                    if (!reseed.Success) return ResetResult.Failed($"Reseed failed: {reseed.Error}");
                }
            }

            return ResetResult.Succeeded(entitiesDeleted, stopwatch.Elapsed);
        }
        catch (Exception ex)
        {
            stopwatch.Stop();
            _logger.LogError(ex, "Failed to reset data for domain {DomainId}", domainId);
            // A bulk-delete exception rethrown by BulkDeleteViaApiAsync lands here, so deletes
            // already done stay done while the result reports failure with the exception message.
            return ResetResult.Failed(ex.Message);
        }
    }

    /// <summary>
    /// Calls a bulk delete API endpoint on the tenant host
    /// </summary>
    private async Task<int> BulkDeleteViaApiAsync(
        HttpClient httpClient,
        string endpoint,
        CancellationToken ct)
    {
        // A non-success status is logged and counted as 0 deleted, so the reset moves on to the
        // next type; only an exception stops the reset.
        try
        {
            // An exception, cancellation included, is logged and rethrown, so the reset fails.
            var response = await httpClient.DeleteAsync(endpoint, ct);
            if (response.IsSuccessStatusCode)
            {
                var json = await response.Content.ReadAsStringAsync(ct);
                var result = System.Text.Json.JsonSerializer.Deserialize<BulkDeleteResponse>(json,
                    new System.Text.Json.JsonSerializerOptions { PropertyNameCaseInsensitive = true });
                // TotalDeleted is read case-insensitively from the body, and a body of JSON null
                // gives 0. An empty or non-JSON body throws, which is logged and rethrown below.
                return result?.TotalDeleted ?? 0;
            }
            else
            {
                var error = await response.Content.ReadAsStringAsync(ct);
                _logger.LogWarning("Bulk delete failed for {Endpoint}: {StatusCode} - {Error}",
                    endpoint, response.StatusCode, error);
                return 0;
            }
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Error calling bulk delete endpoint {Endpoint}", endpoint);
            throw;
        }
    }

    /// <summary>
    /// Builds status from the static in-memory cache filled by successful seeds and recomputes
    /// EnabledBundles from the domain's current modules on every call. An unknown domain gets a
    /// not-seeded status with no bundles, and a known but never-seeded domain gets a fresh status
    /// that is not cached. The cache lives only as long as the process, so after a restart every
    /// domain reads as not seeded.
    /// </summary>
    public async Task<SeedingStatus> GetSeedingStatusAsync(string domainId)
    {
        var domain = await _domainService.GetDomainByIdAsync(domainId);
        if (domain == null)
        {
            return new SeedingStatus { DomainId = domainId, HasBeenSeeded = false };
        }

        // Return cached status or create new one
        if (_seedingStatusCache.TryGetValue(domainId, out var status))
        {
            // Update enabled bundles based on current domain modules
            var enabledModules = _domainService.GetEnabledModulesForDomain(domainId).ToList();
            // This writes onto the cached object itself, so later readers of the cache entry also
            // see the new bundle list.
            status.EnabledBundles = GetBundlesForModules(enabledModules);
            return status;
        }

        // Initial status based on domain modules
        var initialModules = _domainService.GetEnabledModulesForDomain(domainId).ToList();
        return new SeedingStatus
        {
            DomainId = domainId,
            HasBeenSeeded = false,
            EnabledBundles = GetBundlesForModules(initialModules)
        };
    }

    /// <summary>
    /// Turns bundle ids into module ids, with the auth bundle always included, and passes the whole
    /// module list to SetDomainModulesAsync for the domain. An unknown domain or any exception
    /// yields a failed result instead of a throw.
    /// </summary>
    public async Task<BundleApplyResult> ApplyModuleBundlesAsync(
        string domainId,
        IEnumerable<string> bundleIds)
    {
        try
        {
            var domain = await _domainService.GetDomainByIdAsync(domainId);
            if (domain == null)
            {
                return BundleApplyResult.Failed($"Domain not found: {domainId}");
            }

            // Always include core auth module
            var bundleList = bundleIds.ToList();
            // The check is exact and case-sensitive: ["catalog"] becomes ["auth", "catalog"],
            // while ["Auth"] gains a separate "auth" entry at the front.
            if (!bundleList.Contains("auth"))
            {
                bundleList.Insert(0, "auth");
            }

            var moduleIds = ModuleBundles.GetModuleIdsForBundles(bundleList);

            _logger.LogInformation(
                "Applying bundles {Bundles} to domain {DomainId}. Modules: {Modules}",
                string.Join(", ", bundleList),
                domainId,
                string.Join(", ", moduleIds));

            await _domainService.SetDomainModulesAsync(domainId, moduleIds);

            return new BundleApplyResult
            {
                Success = true,
                EnabledModules = moduleIds
            };
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to apply bundles to domain {DomainId}", domainId);
            return BundleApplyResult.Failed(ex.Message);
        }
    }

    /// <summary>
    /// Resolves or creates a domain for the hostname, gives it the module list of the requested
    /// bundles, then seeds it. The returned Success mirrors the seed alone. BundleResult is
    /// reported as successful whenever this point is reached, because a failing module update
    /// throws into the catch instead.
    /// </summary>
    public async Task<QuickDeployResult> QuickDeployAsync(
        QuickDeployRequest request,
        CancellationToken ct = default)
    {
        try
        {
            _logger.LogInformation(
                "Quick deploy starting: {Hostname}",
                request.Hostname);

            // Step 1: Apply module bundles
            var moduleIds = ModuleBundles.GetModuleIdsForBundles(request.BundleIds);

            // Step 2: Check if domain already exists
            var existingDomain = await _domainService.ResolveDomainAsync(request.Hostname);

            DomainInfo domain;

            // An existing domain keeps its database settings; only its modules are replaced, and
            // the request's DatabaseProvider and DisplayName are not applied to it.
            if (existingDomain != null)
            {
                // Domain already exists - use it and update modules
                _logger.LogInformation(
                    "Domain already exists: {DomainId} ({Hostname}). Will seed existing domain.",
                    existingDomain.Id, existingDomain.Hostname);

                domain = existingDomain;

                // Update modules for existing domain
                await _domainService.SetDomainModulesAsync(domain.Id, moduleIds);
            }
            else
            {
                // Step 2a: Generate database path for SQLite
                var connectionString = string.Empty;
                // The comparison is exact, so "sqlite" in lower case gets no generated path. The
                // domain is then created with an empty connection string, as it is for every other
                // provider on this branch.
                if (request.DatabaseProvider == "SQLite")
                {
                    // Dots become dashes, so shop.example.com maps to shop-example-com.db in
                    // data/domains under the application's base directory.
                    var hostnameSlug = request.Hostname.Replace(".", "-");
                    var dbFileName = $"{hostnameSlug}.db";
                    var dbPath = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "data", "domains", dbFileName));

                    // Ensure directory exists
                    var dbDirectory = Path.GetDirectoryName(dbPath);
                    if (!string.IsNullOrEmpty(dbDirectory) && !Directory.Exists(dbDirectory))
                    {
                        Directory.CreateDirectory(dbDirectory);
                        _logger.LogInformation("Created database directory: {Directory}", dbDirectory);
                    }

                    // Only the path goes into the connection string; the database file itself is
                    // not created here.
                    connectionString = $"Data Source={dbPath}";
                    _logger.LogInformation("SQLite database path: {Path}", dbPath);
                }

                // Step 3: Create domain
                var createRequest = new CreateDomainRequest
                {
                    Hostname = request.Hostname,
                    DisplayName = request.DisplayName,
                    DatabaseProvider = request.DatabaseProvider,
                    ConnectionString = connectionString,
                    IsActive = request.ActivateImmediately,
                    EnabledModuleIds = moduleIds
                };

                // Modules travel in the create request on this branch, so SetDomainModulesAsync is
                // called only for existing domains.
                domain = await _domainService.CreateDomainAsync(createRequest);

                _logger.LogInformation(
                    "Domain created: {DomainId} ({Hostname})",
                    domain.Id, domain.Hostname);
            }

            // Step 4: Seed test data
            var profile = GetAvailableProfiles()
                .FirstOrDefault(p => p.Id == request.ProfileId)
                ?? TestDataProfiles.Standard;

            // A seed failure does not undo domain creation or module changes; the domain stays,
            // and the seed result explains the failure.
            var seedingResult = await SeedTestDataAsync(domain.Id, profile, ct);

            return new QuickDeployResult
            {
                Success = seedingResult.Success,
                DomainId = domain.Id,
                Hostname = domain.Hostname,
                BundleResult = new BundleApplyResult
                {
                    Success = true,
                    EnabledModules = moduleIds
                },
                SeedingResult = seedingResult
            };
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Quick deploy failed for {Hostname}", request.Hostname);
            // On an exception, DomainId, Hostname, BundleResult and SeedingResult are left unset,
            // even if the domain had already been created.
            return new QuickDeployResult
            {
                Success = false,
                Error = ex.Message
            };
        }
    }

    /// <summary>
    /// Counts come from the tenant database when the domain has a connection string. Otherwise they
    /// come from the counts cached by the last successful seed, or an empty dictionary when neither
    /// exists. Cached counts are generated counts, while database counts reflect the rows actually
    /// stored.
    /// </summary>
    public async Task<Dictionary<string, int>> GetEntityCountsAsync(string domainId)
    {
        var domain = await _domainService.GetDomainByIdAsync(domainId);
        if (domain == null || string.IsNullOrEmpty(domain.ConnectionString))
        {
            // Return cached counts if no connection string
            if (_seedingStatusCache.TryGetValue(domainId, out var status))
            {
                // Returns the cached dictionary instance itself, not a copy.
                return status.CurrentEntityCounts;
            }
            return new Dictionary<string, int>();
        }

        // Query actual database for entity counts
        return await GetDatabaseEntityCountsAsync(domain);
    }

    /// <summary>
    /// Any product, or failing that any category, is taken as seeded data; without a connection
    /// string it falls back to the cached HasBeenSeeded flag. A database error is logged and
    /// reported as false.
    /// </summary>
    public async Task<bool> HasTestDataAsync(string domainId)
    {
        var domain = await _domainService.GetDomainByIdAsync(domainId);
        if (domain == null || string.IsNullOrEmpty(domain.ConnectionString))
        {
            // Check cache
            return _seedingStatusCache.TryGetValue(domainId, out var status) && status.HasBeenSeeded;
        }

        try
        {
            // A new context is built for each call and disposed on exit; the provider is chosen
            // from the domain's DatabaseProvider text.
            await using var dbContext = CreateTenantDbContext(domain);
            // Check if there are any products (as indicator of seeded data)
            var hasProducts = await dbContext.Products.AnyAsync();
            if (hasProducts) return true;

            // Also check categories
            return await dbContext.Categories.AnyAsync();
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Failed to check for test data in domain {DomainId}", domainId);
            return false;
        }
    }

    #region Private Methods

    /// <summary>
    /// Static, so every instance of this service in the process shares one cache keyed by domain
    /// id; entries are added by UpdateSeedingStatus and never removed in this class.
    /// </summary>
    private static readonly System.Collections.Concurrent.ConcurrentDictionary<string, SeedingStatus> _seedingStatusCache = new();

    /// <summary>
    /// Records one seed in the cache: it creates the domain's entry on first use, overwrites the
    /// latest-seed fields and prepends a history entry, keeping at most 10 entries with the newest
    /// first.
    /// </summary>
    private void UpdateSeedingStatus(
        string domainId,
        string profileId,
        Dictionary<string, int> entities,
        TimeSpan duration,
        bool success)
    {
        var historyEntry = new SeedingHistoryEntry
        {
            Date = DateTime.UtcNow,
            Operation = SeedingOperation.Seed,
            ProfileId = profileId,
            EntitiesAffected = entities,
            Success = success,
            Duration = duration
        };

        if (!_seedingStatusCache.TryGetValue(domainId, out var status))
        {
            status = new SeedingStatus { DomainId = domainId };
            _seedingStatusCache[domainId] = status;
        }

        status.HasBeenSeeded = success;
        status.LastSeedDate = DateTime.UtcNow;
        status.LastProfileUsed = profileId;
        // CurrentEntityCounts and the new history entry's EntitiesAffected both refer to the
        // dictionary passed in.
        status.CurrentEntityCounts = entities;
        status.History.Insert(0, historyEntry);

        // Keep only last 10 history entries
        if (status.History.Count > 10)
        {
            // Inserting at index 0 puts the newest entry first, so with 11 entries Take(10) drops
            // the oldest.
            status.History = status.History.Take(10).ToList();
        }
    }

    /// <summary>
    /// A bundle counts as enabled only when every one of its modules is enabled: modules a, b and c
    /// enable a bundle of a and b but not one of a and d. A bundle with no modules always
    /// qualifies, because All is true on an empty list.
    /// </summary>
    private List<string> GetBundlesForModules(List<string> moduleIds)
    {
        var bundles = new List<string>();
        foreach (var bundle in ModuleBundles.All)
        {
            if (bundle.ModuleIds.All(m => moduleIds.Contains(m)))
            {
                bundles.Add(bundle.Id);
            }
        }
        return bundles;
    }

    /// <summary>
    /// A tenant on this machine is called over plain HTTP; any other over HTTPS.
    /// </summary>
    internal static bool IsLocalTenant(string hostname) => hostname.Contains("localhost") || hostname.StartsWith("127.");

    /// <summary>
    /// Chooses the EF Core provider from DatabaseProvider, case-insensitively. PostgreSQL, postgres
    /// or npgsql select Npgsql, sqlserver or mssql select SQL Server, and any other value, SQLite
    /// included, falls back to SQLite. The caller owns the returned context and disposes it.
    /// </summary>
    private TenantDbContext CreateTenantDbContext(DomainInfo domain)
    {
        _logger.LogDebug(
            "Creating TenantDbContext for domain {DomainId} with provider {Provider}",
            domain.Id, domain.DatabaseProvider);

        var optionsBuilder = new DbContextOptionsBuilder<TenantDbContext>();

        switch (domain.DatabaseProvider.ToLowerInvariant())
        {
            case "postgresql":
            case "postgres":
            case "npgsql":
                optionsBuilder.UseNpgsql(domain.ConnectionString);
                break;
            case "sqlserver":
            case "mssql":
                optionsBuilder.UseSqlServer(domain.ConnectionString);
                break;
            default:
                optionsBuilder.UseSqlite(domain.ConnectionString);
                break;
        }

        return new TenantDbContext(optionsBuilder.Options);
    }

    private async Task ClearExistingDataAsync(TenantDbContext dbContext, CancellationToken ct)
    {
        // Remove in order respecting foreign key constraints
        dbContext.OrderItems.RemoveRange(dbContext.OrderItems);
        dbContext.ProductReviews.RemoveRange(dbContext.ProductReviews);
        dbContext.Orders.RemoveRange(dbContext.Orders);
        dbContext.Customers.RemoveRange(dbContext.Customers);
        dbContext.Products.RemoveRange(dbContext.Products);
        dbContext.Categories.RemoveRange(dbContext.Categories);
        dbContext.DiscountCodes.RemoveRange(dbContext.DiscountCodes);
        dbContext.ShippingMethods.RemoveRange(dbContext.ShippingMethods);

        await dbContext.SaveChangesAsync(ct);
    }

    private async Task<int> DeleteAllAsync<T>(TenantDbContext dbContext, DbSet<T> dbSet) where T : class
    {
        var count = await dbSet.CountAsync();
        if (count > 0)
        {
            await dbSet.ExecuteDeleteAsync();
        }
        return count;
    }

    /// <summary>
    /// Runs the seven counts one after another on a single context, since a DbContext does not
    /// allow parallel queries. If any count fails, the whole result is an empty dictionary rather
    /// than a partial one.
    /// </summary>
    private async Task<Dictionary<string, int>> GetDatabaseEntityCountsAsync(DomainInfo domain)
    {
        try
        {
            await using var dbContext = CreateTenantDbContext(domain);
            return new Dictionary<string, int>
            {
                ["Categories"] = await dbContext.Categories.CountAsync(),
                ["Products"] = await dbContext.Products.CountAsync(),
                ["Customers"] = await dbContext.Customers.CountAsync(),
                ["Orders"] = await dbContext.Orders.CountAsync(),
                ["Reviews"] = await dbContext.ProductReviews.CountAsync(),
                ["Discounts"] = await dbContext.DiscountCodes.CountAsync(),
                ["ShippingMethods"] = await dbContext.ShippingMethods.CountAsync()
            };
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Failed to get entity counts for domain");
            return new Dictionary<string, int>();
        }
    }

    #endregion
}
