using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using MelnoLia.AMS.Data;
using MelnoLia.AMS.Models;
using MelnoLia.Core.Constants;
using MelnoLia.Core.Data;
using MelnoLia.Core.Enums;
using MelnoLia.Core.Models;
using MelnoLia.Deployment.Admin.Models;

namespace MelnoLia.Deployment.Admin.Services;

/// <summary>
/// Service for test data seeding and reset operations
/// </summary>
public class TestDataService : ITestDataService
{
    private readonly AmsDbContext _amsContext;
    private readonly IDomainDbContextFactory _domainDbFactory;
    private readonly ITestDataFactory _dataFactory;
    private readonly ILogger<TestDataService> _logger;

    private static readonly TestDataProfile[] AvailableProfiles =
    [
        TestDataProfiles.Minimal,
        TestDataProfiles.Standard,
        TestDataProfiles.Large,
        TestDataProfiles.CleanSlate
    ];

    public TestDataService(
        AmsDbContext amsContext,
        IDomainDbContextFactory domainDbFactory,
        ITestDataFactory dataFactory,
        ILogger<TestDataService> logger)
    {
        _amsContext = amsContext;
        _domainDbFactory = domainDbFactory;
        _dataFactory = dataFactory;
        _logger = logger;
    }

    /// <summary>
    /// Tops up a tenant database from a profile. Each core entity type is generated only when its
    /// current row count is below the profile's count, and then the full profile count is added,
    /// not just the shortfall. For example, 3 existing users with UserCount 5 gives 8 users.
    /// Failures are logged and returned as a failed result rather than thrown.
    /// </summary>
    public async Task<SeedingResult> SeedTestDataAsync(
        string domainId,
        TestDataProfile profile,
        CancellationToken ct = default)
    {
        _logger.LogInformation("Seeding test data for domain {DomainId} using profile {Profile}", domainId, profile.Id);

        var domain = await _amsContext.Domains.FindAsync([domainId], ct);
        if (domain == null)
        {
            return SeedingResult.Failed("Domain not found");
        }

        var startTime = DateTime.UtcNow;
        var createdCounts = new Dictionary<string, int>();

        try
        {
            await using var context = await _domainDbFactory.CreateDbContextAsync(domainId);
            // Creates the schema when the tenant database does not exist yet, so seeding works on
            // a freshly created domain.
            await context.Database.EnsureCreatedAsync(ct);

            // Set seed for reproducibility
            if (profile.RandomSeed.HasValue)
            {
                // Fixes the shared factory's random sequence, so the same profile on an empty
                // database yields the same data. Without a seed, the factory keeps whatever state
                // it already has.
                _dataFactory.SetSeed(profile.RandomSeed.Value);
            }

            // Get existing data for references
            var existingUserIds = await context.Users.Select(u => u.Id).ToListAsync(ct);
            // Existing ids are loaded so that new products and orders can reference rows that were
            // already there as well as the ones added below.
            var existingCategoryIds = await context.Categories.Select(c => c.Id).ToListAsync(ct);
            var existingProductIds = await context.Products.Select(p => p.Id).ToListAsync(ct);
            var existingCustomerIds = await context.Customers.Select(c => c.Id).ToListAsync(ct);

            // Seed Users
            if (profile.CoreEntities.UserCount > 0 && existingUserIds.Count < profile.CoreEntities.UserCount)
            {
                var users = _dataFactory.GenerateUsers(profile.CoreEntities.UserCount, profile.CoreEntities.IncludeSuperAdmin)
                    .Select(g => new User
                    {
                        Id = g.Id,
                        Email = g.Email,
                        DisplayName = g.DisplayName,
                        FirstName = g.FirstName,
                        LastName = g.LastName,
                        PasswordHash = g.PasswordHash,
                        EmailConfirmed = g.EmailConfirmed,
                        IsActive = g.IsActive,
                        CreatedUtc = g.CreatedUtc
                    }).ToList();

                // Newly generated ids are appended so that later steps in this run, such as
                // products and orders, can link to them before anything is saved.
                existingUserIds.AddRange(users.Select(u => u.Id));
                context.Users.AddRange(users);
                createdCounts["Users"] = users.Count;
            }

            // Seed Categories
            if (profile.CoreEntities.CategoryCount > 0 && existingCategoryIds.Count < profile.CoreEntities.CategoryCount)
            {
                var categories = _dataFactory.GenerateCategories(profile.CoreEntities.CategoryCount)
                    .Select(g => new Category
                    {
                        Id = g.Id,
                        Name = g.Name,
                        Slug = g.Slug,
                        Description = g.Description,
                        IsActive = g.IsActive,
                        SortOrder = g.SortOrder,
                        CreatedUtc = g.CreatedUtc
                    }).ToList();

                existingCategoryIds.AddRange(categories.Select(c => c.Id));
                context.Categories.AddRange(categories);
                createdCounts["Categories"] = categories.Count;
            }

            // Seed Products
            if (profile.CoreEntities.ProductCount > 0 && existingProductIds.Count < profile.CoreEntities.ProductCount)
            {
                // Products receive the merged category id list and pick their category links from
                // it; if the list is empty, a product gets no category links.
                var generatedProducts = _dataFactory.GenerateProducts(
                        profile.CoreEntities.ProductCount,
                        existingCategoryIds,
                        profile.CoreEntities.IncludeProductImages)
                    .ToList();

                var products = generatedProducts
                    .Select(g => new Product
                    {
                        Id = g.Id,
                        Sku = g.Sku,
                        Name = g.Name,
                        Slug = g.Slug,
                        Description = g.Description,
                        Price = g.Price,
                        CompareAtPrice = g.CompareAtPrice,
                        StockQuantity = g.StockQuantity,
                        Weight = g.Weight,
                        IsActive = g.IsActive,
                        IsFeatured = g.IsFeatured,
                        TrackInventory = g.TrackInventory,
                        CreatedUtc = g.CreatedUtc
                    }).ToList();

                // Add category links
                foreach (var gen in generatedProducts)
                {
                    // Join rows are added separately because the generated product only carries
                    // category ids and the Product entity is built without links.
                    foreach (var catId in gen.CategoryIds)
                    {
                        context.ProductCategories.Add(new ProductCategory
                        {
                            ProductId = gen.Id,
                            CategoryId = catId
                        });
                    }
                }

                existingProductIds.AddRange(products.Select(p => p.Id));
                context.Products.AddRange(products);
                createdCounts["Products"] = products.Count;
            }

            // Seed Customers
            if (profile.CoreEntities.CustomerCount > 0 && existingCustomerIds.Count < profile.CoreEntities.CustomerCount)
            {
                var customers = _dataFactory.GenerateCustomers(profile.CoreEntities.CustomerCount)
                    .Select(g => new Customer
                    {
                        Id = g.Id,
                        Email = g.Email,
                        FirstName = g.FirstName,
                        LastName = g.LastName,
                        CompanyName = g.CompanyName,
                        PhoneNumber = g.PhoneNumber,
                        UserId = g.UserId,
                        EmailVerified = g.EmailVerified,
                        CreatedAt = g.CreatedAt
                    }).ToList();

                existingCustomerIds.AddRange(customers.Select(c => c.Id));
                context.Customers.AddRange(customers);
                createdCounts["Customers"] = customers.Count;
            }

            // Core entities are saved first, so that orders saved later reference customers and
            // products already in the database.
            await context.SaveChangesAsync(ct);

            // Optional entities
            if (profile.OptionalEntities.Discounts.Enabled)
            {
                // Discounts and shipping methods have no existence check, so every seeding run
                // adds another full set of them.
                var discounts = _dataFactory.GenerateDiscounts(profile.OptionalEntities.Discounts.Count)
                    .Select(g => new Discount
                    {
                        Id = g.Id,
                        Code = g.Code,
                        Description = g.Description,
                        DiscountType = g.DiscountType,
                        DiscountValue = g.DiscountValue,
                        MinimumOrderAmount = g.MinimumOrderAmount,
                        MaxUses = g.MaxUses,
                        CurrentUses = g.CurrentUses,
                        StartsUtc = g.StartsUtc,
                        ExpiresUtc = g.ExpiresUtc,
                        IsActive = g.IsActive
                    }).ToList();

                context.Discounts.AddRange(discounts);
                createdCounts["Discounts"] = discounts.Count;
            }

            if (profile.OptionalEntities.Shipping.Enabled)
            {
                var methods = _dataFactory.GenerateShippingMethods(profile.OptionalEntities.Shipping.Count)
                    .Select(g => new ShippingMethod
                    {
                        Id = g.Id,
                        Name = g.Name,
                        Description = g.Description,
                        BaseCost = g.BaseCost,
                        MinDeliveryDays = g.MinDeliveryDays,
                        MaxDeliveryDays = g.MaxDeliveryDays,
                        IsActive = g.IsActive
                    }).ToList();

                context.ShippingMethods.AddRange(methods);
                createdCounts["ShippingMethods"] = methods.Count;
            }

            // Orders need at least one customer and one product to reference; if either list is
            // empty, orders are skipped silently and no count is reported.
            if (profile.OptionalEntities.Orders.Enabled && existingCustomerIds.Count > 0 && existingProductIds.Count > 0)
            {
                var orders = _dataFactory.GenerateOrders(profile.OptionalEntities.Orders.Count, existingCustomerIds, existingProductIds).ToList();
                foreach (var genOrder in orders)
                {
                    var order = new Order
                    {
                        Id = genOrder.Id,
                        OrderNumber = genOrder.OrderNumber,
                        CustomerId = genOrder.CustomerId,
                        FirstName = genOrder.FirstName,
                        LastName = genOrder.LastName,
                        Email = genOrder.Email,
                        BillingAddress = genOrder.BillingAddress,
                        BillingCity = genOrder.BillingCity,
                        BillingPostalCode = genOrder.BillingPostalCode,
                        BillingCountry = genOrder.BillingCountry,
                        Subtotal = genOrder.Subtotal,
                        TaxRate = genOrder.TaxRate,
                        TaxAmount = genOrder.TaxAmount,
                        ShippingCost = genOrder.ShippingCost,
                        Total = genOrder.Total,
                        Currency = genOrder.Currency,
                        Status = genOrder.Status,
                        CreatedAt = genOrder.CreatedAt
                    };
                    context.Orders.Add(order);

                    foreach (var item in genOrder.Items)
                    {
                        context.OrderItems.Add(new OrderItem
                        {
                            Id = item.Id,
                            OrderId = order.Id,
                            ProductId = item.ProductId,
                            Sku = item.Sku,
                            Name = item.Name,
                            Quantity = item.Quantity,
                            UnitPrice = item.UnitPrice,
                            TotalPrice = item.TotalPrice
                        });
                    }
                }
                createdCounts["Orders"] = orders.Count;
            }

            // Second save for optional entities. A failure here leaves the core entities from the
            // first save in place.
            await context.SaveChangesAsync(ct);

            var duration = DateTime.UtcNow - startTime;
            _logger.LogInformation("Seeded test data for domain {DomainId} in {Duration}ms", domainId, duration.TotalMilliseconds);

            return SeedingResult.Succeeded(createdCounts, duration, profile.Id);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error seeding test data for domain {DomainId}", domainId);
            return SeedingResult.Failed($"Seeding failed: {ex.Message}");
        }
    }

    /// <summary>
    /// Deletes the requested entity types in list order, using set-based deletes, and may reseed
    /// afterwards. The result dictionary mixes deleted counts, keyed by display name, with "Seeded
    /// …" counts and the admin-recreation marker.
    /// </summary>
    public async Task<ResetResult> ResetDataAsync(
        string domainId,
        DataResetRequest request,
        CancellationToken ct = default)
    {
        _logger.LogInformation("Resetting data for domain {DomainId}, entities: {Entities}",
            domainId, string.Join(", ", request.EntityTypes));

        var domain = await _amsContext.Domains.FindAsync([domainId], ct);
        if (domain == null)
        {
            return ResetResult.Failed("Domain not found");
        }

        var startTime = DateTime.UtcNow;
        var deletedCounts = new Dictionary<string, int>();

        try
        {
            await using var context = await _domainDbFactory.CreateDbContextAsync(domainId);

            // Order matters when rows reference each other: listing Products before Orders can
            // fail on order items that still point at those products. ResetableEntityType.All
            // matches no case and deletes nothing.
            foreach (var entityType in request.EntityTypes)
            {
                int deleted = entityType switch
                {
                    ResetableEntityType.Orders => await DeleteOrdersAsync(context, request.CreatedAfter),
                    ResetableEntityType.Reviews => await DeleteReviewsAsync(context, request.CreatedAfter),
                    ResetableEntityType.Transactions => await DeleteTransactionsAsync(context, request.CreatedAfter),
                    ResetableEntityType.Sessions => await DeleteSessionsAsync(context, request.CreatedAfter),
                    ResetableEntityType.Customers => await DeleteCustomersAsync(context, request.CreatedAfter, request.PreserveAdminUsers),
                    ResetableEntityType.Products => await DeleteProductsAsync(context, request.CreatedAfter),
                    ResetableEntityType.Categories => await DeleteCategoriesAsync(context, request.CreatedAfter),
                    ResetableEntityType.Discounts => await DeleteDiscountsAsync(context, request.CreatedAfter),
                    ResetableEntityType.Inventory => await DeleteInventoryAsync(context, request.CreatedAfter),
                    ResetableEntityType.Users => await DeleteUsersAsync(context, request.CreatedAfter, request.PreserveAdminUsers),
                    _ => 0
                };

                // Types with zero deleted rows are left out of the result rather than reported as
                // zero.
                if (deleted > 0)
                {
                    deletedCounts[entityType.GetDisplayName()] = deleted;
                }
            }

            // Clear DbContext cache after bulk delete
            context.ChangeTracker.Clear();

            // Reseed if requested
            if (request.ReseedAfterReset && !string.IsNullOrEmpty(request.ReseedProfileId))
            {
                // An unknown profile id skips reseeding without any error. A failed reseed is also
                // dropped silently, while the reset itself still reports success.
                var profile = AvailableProfiles.FirstOrDefault(p => p.Id == request.ReseedProfileId);
                if (profile != null)
                {
                    // Opens its own tenant context, so it does not see anything tracked in this
                    // one.
                    var seedResult = await SeedTestDataAsync(domainId, profile, ct);
                    if (seedResult.Success)
                    {
                        foreach (var (key, value) in seedResult.EntitiesCreated)
                        {
                            deletedCounts[$"Seeded {key}"] = value;
                        }
                    }
                }
            }
            else if (request.ReseedAfterReset)
            {
                // Create minimal admin user if everything was wiped
                var adminExists = await context.Users.AnyAsync(u => u.Email == "admin@test.local", ct);
                if (!adminExists)
                {
                    context.Users.Add(new User
                    {
                        Id = Guid.NewGuid().ToString(),
                        Email = "admin@test.local",
                        DisplayName = "Admin",
                        PasswordHash = AuthConstants.TestDataPassword,
                        EmailConfirmed = true,
                        IsActive = true,
                        CreatedUtc = DateTime.UtcNow
                    });
                    await context.SaveChangesAsync(ct);
                    deletedCounts["Recreated admin user"] = 1;
                }
            }

            var duration = DateTime.UtcNow - startTime;
            _logger.LogInformation("Reset completed for domain {DomainId} in {Duration}ms", domainId, duration.TotalMilliseconds);

            return ResetResult.Succeeded(deletedCounts, duration);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error resetting data for domain {DomainId}", domainId);
            return ResetResult.Failed($"Reset failed: {ex.Message}");
        }
    }

    public IReadOnlyList<TestDataProfile> GetAvailableProfiles() => AvailableProfiles;

    public IReadOnlyList<ModuleBundle> GetAvailableBundles() => ModuleBundles.All;

    public async Task<SeedingStatus> GetSeedingStatusAsync(string domainId)
    {
        // A domain that does not exist returns empty counts with HasBeenSeeded false rather than
        // failing.
        var domain = await _amsContext.Domains.FindAsync([domainId]);
        if (domain == null)
        {
            return new SeedingStatus { DomainId = domainId };
        }

        await using var context = await _domainDbFactory.CreateDbContextAsync(domainId);

        // Counts run one after another on the same context, because a DbContext does not allow
        // concurrent queries.
        var entityCounts = new Dictionary<string, int>
        {
            ["Users"] = await context.Users.CountAsync(),
            ["Categories"] = await context.Categories.CountAsync(),
            ["Products"] = await context.Products.CountAsync(),
            ["Customers"] = await context.Customers.CountAsync(),
            ["Orders"] = await context.Orders.CountAsync(),
            ["Reviews"] = await context.ProductReviews.CountAsync(),
            ["Discounts"] = await context.Discounts.CountAsync(),
            ["TransactionLogs"] = await context.PaymentTransactionLogs.CountAsync(),
            ["Sessions"] = await context.UserSessions.CountAsync()
        };

        return new SeedingStatus
        {
            DomainId = domainId,
            HasBeenSeeded = entityCounts.Any(kv => kv.Value > 0),
            CurrentEntityCounts = entityCounts
        };
    }

    /// <summary>
    /// Enables every module of the requested bundles and of the bundles they require. Activations
    /// that already exist and are enabled are left unchanged and are not listed in EnabledModules.
    /// Unknown bundle ids are ignored.
    /// </summary>
    public async Task<BundleApplyResult> ApplyModuleBundlesAsync(string domainId, IEnumerable<string> bundleIds)
    {
        var domain = await _amsContext.Domains.FindAsync([domainId]);
        if (domain == null)
        {
            return BundleApplyResult.Failed("Domain not found");
        }

        var moduleIds = ModuleBundles.GetModuleIdsForBundles(bundleIds);
        var result = new BundleApplyResult();

        foreach (var moduleId in moduleIds)
        {
            // One lookup per module; rows added earlier in this loop are not visible to the query,
            // but GetModuleIdsForBundles never returns duplicates.
            var existing = await _amsContext.ModuleActivations
                .FirstOrDefaultAsync(m => m.DomainId == domainId && m.ModuleId == moduleId);

            if (existing == null)
            {
                _amsContext.ModuleActivations.Add(new ModuleActivation
                {
                    Id = Guid.NewGuid().ToString(),
                    DomainId = domainId,
                    ModuleId = moduleId,
                    IsEnabled = true,
                    ResolvedVersion = "1.0.0",
                    ActivatedUtc = DateTime.UtcNow
                });
                result.EnabledModules.Add(moduleId);
            }
            else if (!existing.IsEnabled)
            {
                existing.IsEnabled = true;
                result.EnabledModules.Add(moduleId);
            }
        }

        // All activations are saved in one call, so either all of them persist or none do.
        await _amsContext.SaveChangesAsync();
        result.Success = true;

        return result;
    }

    /// <summary>
    /// Creates the tenant record, then its database, then modules, then seed data. Only a database
    /// failure rolls back the tenant record; a bundle failure returns an error but keeps the domain
    /// and its database. Seeding failures are reported inside SeedingResult while Success stays
    /// true.
    /// </summary>
    public async Task<QuickDeployResult> QuickDeployAsync(QuickDeployRequest request, CancellationToken ct = default)
    {
        _logger.LogInformation("Quick deploying domain {Hostname}", request.Hostname);

        // 1. Create tenant entry
        var domain = new Domain
        {
            Id = Guid.NewGuid().ToString(),
            Hostname = request.Hostname,
            DisplayName = request.DisplayName,
            DatabaseProvider = Enum.Parse<DbProvider>(request.DatabaseProvider),
            IsActive = request.ActivateImmediately,
            CreatedUtc = DateTime.UtcNow
        };

        _amsContext.Domains.Add(domain);
        // Saved first so the database factory can resolve the new domain by id.
        await _amsContext.SaveChangesAsync(ct);

        // 2. Create physical database (must happen BEFORE applying modules!)
        try
        {
            await _domainDbFactory.CreateDatabaseAsync(domain.Id);
        }
        catch (Exception ex)
        {
            // Cleanup: remove domain entry if database creation fails
            _amsContext.Domains.Remove(domain);
            await _amsContext.SaveChangesAsync(ct);

            return new QuickDeployResult
            {
                Success = false,
                Error = $"Failed to create database: {ex.Message}"
            };
        }

        // 3. Apply module bundles (AFTER database exists!)
        BundleApplyResult? bundleResult = null;
        if (request.BundleIds.Count > 0)
        {
            bundleResult = await ApplyModuleBundlesAsync(domain.Id, request.BundleIds);
            if (!bundleResult.Success)
            {
                return new QuickDeployResult
                {
                    Success = false,
                    Error = $"Failed to apply module bundles: {bundleResult.Error}"
                };
            }
        }

        // 4. Seed test data (if profile provided)
        SeedingResult? seedingResult = null;
        if (!string.IsNullOrEmpty(request.ProfileId))
        {
            // An unknown profile id skips seeding, leaving SeedingResult null.
            var profile = AvailableProfiles.FirstOrDefault(p => p.Id == request.ProfileId);
            if (profile != null)
            {
                seedingResult = await SeedTestDataAsync(domain.Id, profile, ct);
            }
        }

        _logger.LogInformation("Quick deploy completed for {Hostname} with domain ID {DomainId}",
            request.Hostname, domain.Id);

        return new QuickDeployResult
        {
            Success = true,
            DomainId = domain.Id,
            Hostname = domain.Hostname,
            BundleResult = bundleResult,
            SeedingResult = seedingResult
        };
    }

    /// <summary>
    /// Each call runs the full set of count queries.
    /// </summary>
    public async Task<Dictionary<string, int>> GetEntityCountsAsync(string domainId)
    {
        var status = await GetSeedingStatusAsync(domainId);
        return status.CurrentEntityCounts;
    }

    public async Task<bool> HasTestDataAsync(string domainId)
    {
        var status = await GetSeedingStatusAsync(domainId);
        return status.HasBeenSeeded;
    }

    // Private helper methods for delete operations
    private async Task<int> DeleteOrdersAsync(DomainDbContext context, DateTime? createdAfter)
    {
        // A null createdAfter means every row of the table is deleted.
        var query = context.Orders.AsQueryable();
        if (createdAfter.HasValue)
        {
            query = query.Where(o => o.CreatedAt >= createdAfter.Value);
        }

        // First delete order items via bulk delete to avoid EF reference loading
        var orderIds = query.Select(o => o.Id);
        await context.OrderItems.Where(i => orderIds.Contains(i.OrderId)).ExecuteDeleteAsync();

        // Then delete orders
        var count = await query.CountAsync();
        await query.ExecuteDeleteAsync();
        return count;
    }

    private async Task<int> DeleteReviewsAsync(DomainDbContext context, DateTime? createdAfter)
    {
        var query = context.ProductReviews.AsQueryable();
        if (createdAfter.HasValue)
        {
            query = query.Where(r => r.CreatedAt >= createdAfter.Value);
        }

        var count = await query.CountAsync();
        await query.ExecuteDeleteAsync();
        return count;
    }

    private async Task<int> DeleteTransactionsAsync(DomainDbContext context, DateTime? createdAfter)
    {
        var query = context.PaymentTransactionLogs.AsQueryable();
        if (createdAfter.HasValue)
        {
            query = query.Where(t => t.Timestamp >= createdAfter.Value);
        }

        var count = await query.CountAsync();
        await query.ExecuteDeleteAsync();
        return count;
    }

    private async Task<int> DeleteSessionsAsync(DomainDbContext context, DateTime? createdAfter)
    {
        var query = context.UserSessions.AsQueryable();
        if (createdAfter.HasValue)
        {
            query = query.Where(s => s.CreatedAt >= createdAfter.Value);
        }

        var count = await query.CountAsync();
        await query.ExecuteDeleteAsync();
        return count;
    }

    private async Task<int> DeleteCustomersAsync(DomainDbContext context, DateTime? createdAfter, bool preserveAdmin)
    {
        var query = context.Customers.AsQueryable();
        if (createdAfter.HasValue)
        {
            query = query.Where(c => c.CreatedAt >= createdAfter.Value);
        }
        if (preserveAdmin)
        {
            // Preserve customers with admin emails
            query = query.Where(c => !c.Email.Contains("admin@") && !c.Email.StartsWith("admin"));
        }

        var count = await query.CountAsync();
        await query.ExecuteDeleteAsync();
        return count;
    }

    private async Task<int> DeleteProductsAsync(DomainDbContext context, DateTime? createdAfter)
    {
        var query = context.Products.AsQueryable();
        if (createdAfter.HasValue)
        {
            query = query.Where(p => p.CreatedUtc >= createdAfter.Value);
        }

        var count = await query.CountAsync();
        // Rows that reference these products, such as order items or category links, may block the
        // delete, depending on the database's foreign key rules.
        await query.ExecuteDeleteAsync();
        return count;
    }

    private async Task<int> DeleteCategoriesAsync(DomainDbContext context, DateTime? createdAfter)
    {
        var query = context.Categories.AsQueryable();
        if (createdAfter.HasValue)
        {
            query = query.Where(c => c.CreatedUtc >= createdAfter.Value);
        }

        var count = await query.CountAsync();
        await query.ExecuteDeleteAsync();
        return count;
    }

    private async Task<int> DeleteDiscountsAsync(DomainDbContext context, DateTime? createdAfter)
    {
        var query = context.Discounts.AsQueryable();
        if (createdAfter.HasValue)
        {
            // This filter uses CreatedDate, which is not among the fields set when discounts are
            // seeded.
            query = query.Where(d => d.CreatedDate >= createdAfter.Value);
        }

        var count = await query.CountAsync();
        await query.ExecuteDeleteAsync();
        return count;
    }

    private async Task<int> DeleteInventoryAsync(DomainDbContext context, DateTime? createdAfter)
    {
        var query = context.InventoryAdjustments.AsQueryable();
        if (createdAfter.HasValue)
        {
            query = query.Where(i => i.CreatedUtc >= createdAfter.Value);
        }

        var count = await query.CountAsync();
        await query.ExecuteDeleteAsync();
        return count;
    }

    private async Task<int> DeleteUsersAsync(DomainDbContext context, DateTime? createdAfter, bool preserveAdmin)
    {
        var query = context.Users.AsQueryable();
        if (createdAfter.HasValue)
        {
            query = query.Where(u => u.CreatedUtc >= createdAfter.Value);
        }
        if (preserveAdmin)
        {
            query = query.Where(u => !u.Email.Contains("admin@") && !u.Email.StartsWith("admin"));
        }

        var count = await query.CountAsync();
        await query.ExecuteDeleteAsync();
        return count;
    }
}
