/*
 * Builds fake e-commerce seed data with the Bogus library: users, categories, products, customers,
 * orders, reviews, discounts and shipping methods. Each Generate method creates its own Faker with
 * ordered RuleFor rules, so later rules can read values set by earlier ones on the same object.
 * Related records are linked only through id lists passed in by the caller, so categories must
 * exist before products, and customers and products before orders and reviews. SetSeed sets
 * Bogus's global seed; call it before any Generate method so the fakers built afterwards repeat
 * the same output.
 */
using Bogus;
using System.Linq.Expressions;
using System.Security.Cryptography;
using System.Text;

namespace MelnoLia.Deployment.Admin.Services;

/// <summary>
/// Holds no generated data between calls; each method returns a fresh collection, and only the seed
/// state carries over.
/// </summary>
public class TestDataFactory : ITestDataFactory
{
    private int? _seed;

    public void SetSeed(int seed)
    {
        _seed = seed;
        // Bogus fakers created after this line draw from this global Random, which makes later
        // Generate calls repeatable for the same seed; fakers built earlier keep their old source.
        Randomizer.Seed = new Random(seed);

        // Replaces the field's unseeded default with one built from the same seed.
        _randomizer = new Randomizer(seed);
    }

    public IEnumerable<GeneratedUser> GenerateUsers(int count, bool includeSuperAdmin)
    {
        var users = new List<GeneratedUser>();

        // The fixed account is placed first and counts toward the total: count 10 gives the admin
        // plus 9 fake users.
        if (includeSuperAdmin)
        {
            users.Add(new GeneratedUser
            {
                Id = Guid.NewGuid().ToString(),
                Username = "testadmin",
                Email = "admin@test.local",
                PasswordHash = HashPassword("Admin123!"),
                FirstName = "Test",
                LastName = "Admin",
                Roles = new List<string> { "SuperAdmin", "Admin" },
                IsActive = true,
                CreatedAt = DateTime.UtcNow.AddDays(-30)
            });
            // Math.Max keeps the count from going below zero. With count 0 and the admin included,
            // the result is just the admin and Generate(0) adds nothing.
            count = Math.Max(count - 1, 0);
        }

        // Rules run in the order they are declared, so the Email and Username rules can build on
        // the FirstName and LastName already set.
        var faker = new Faker<GeneratedUser>()
            .RuleFor(u => u.Id, f => Guid.NewGuid().ToString())
            .RuleFor(u => u.FirstName, f => f.Name.FirstName())
            .RuleFor(u => u.LastName, f => f.Name.LastName())
            .RuleFor(u => u.Email, (f, u) => f.Internet.Email(u.FirstName, u.LastName).ToLower())
            .RuleFor(u => u.Username, (f, u) => f.Internet.UserName(u.FirstName, u.LastName).ToLower())
            .RuleFor(u => u.PasswordHash, f => HashPassword("Test123!"))
            .RuleFor(u => u.Roles, f => new List<string> { f.PickRandom(new[] { "User", "User", "User", "Admin" }) })
            .RuleFor(u => u.IsActive, f => f.Random.Bool(0.95f))
            .RuleFor(u => u.CreatedAt, f => f.Date.Past(1));

        users.AddRange(faker.Generate(count));
        return users;
    }

    public IEnumerable<GeneratedCategory> GenerateCategories(int count)
    {
        var categories = new List<GeneratedCategory>();

        var baseCategories = new[]
        {
            ("Electronics", "electronics"),
            ("Clothing", "clothing"),
            ("Home & Garden", "home-garden"),
            ("Sports & Outdoors", "sports-outdoors"),
            ("Books & Media", "books-media"),
            ("Health & Beauty", "health-beauty"),
            ("Toys & Games", "toys-games"),
            ("Food & Beverages", "food-beverages"),
            ("Automotive", "automotive"),
            ("Office Supplies", "office-supplies")
        };

        // The first min(count, 10) results are fixed top-level categories. Count 3 gives
        // Electronics, Clothing and Home & Garden. A zero or negative count runs no loop and
        // returns an empty list.
        var toCreate = Math.Min(count, baseCategories.Length);
        int sortOrder = 0;

        for (int i = 0; i < toCreate; i++)
        {
            categories.Add(new GeneratedCategory
            {
                Id = Guid.NewGuid().ToString(),
                Name = baseCategories[i].Item1,
                Slug = baseCategories[i].Item2,
                Description = $"Browse our {baseCategories[i].Item1.ToLower()} collection",
                ParentId = null,
                SortOrder = sortOrder++,
                IsActive = true
            });
        }

        // Any count above 10 adds subcategories. The check on categories.Count keeps PickRandom
        // from running on an empty list.
        if (count > toCreate && categories.Count > 0)
        {
            // PickRandom reads categories before AddRange runs, so every subcategory's parent is
            // one of the fixed top-level ones. The captured sortOrder carries on from the loop:
            // count 12 gives orders 0 to 9, then 10 and 11.
            var subFaker = new Faker<GeneratedCategory>()
                .RuleFor(c => c.Id, f => Guid.NewGuid().ToString())
                .RuleFor(c => c.Name, f => f.Commerce.Categories(1).First())
                .RuleFor(c => c.Slug, (f, c) => c.Name.ToLower().Replace(" ", "-").Replace("&", "and"))
                .RuleFor(c => c.Description, (f, c) => $"Shop {c.Name}")
                .RuleFor(c => c.ParentId, f => f.PickRandom(categories).Id)
                .RuleFor(c => c.SortOrder, f => sortOrder++)
                .RuleFor(c => c.IsActive, f => true);

            categories.AddRange(subFaker.Generate(count - toCreate));
        }

        return categories;
    }

    public IEnumerable<GeneratedProduct> GenerateProducts(int count, IEnumerable<string> categoryIds, bool includeImages)
    {
        var categoryList = categoryIds.ToList();

        // The slug rule lower-cases the name, turns spaces into hyphens and "&" into "and", drops
        // apostrophes, and adds four random alphanumeric characters. For example, "Small Steel
        // Chair" becomes something like "small-steel-chair-a1b2".
        var faker = new Faker<GeneratedProduct>()
            .RuleFor(p => p.Id, f => Guid.NewGuid().ToString())
            .RuleFor(p => p.Name, f => f.Commerce.ProductName())
            .RuleFor(p => p.Slug, (f, p) => p.Name.ToLower().Replace(" ", "-").Replace("&", "and").Replace("'", "") + "-" + f.Random.AlphaNumeric(4))
            .RuleFor(p => p.Description, f => f.Commerce.ProductDescription())
            .RuleFor(p => p.ShortDescription, f => f.Lorem.Sentence(10))
            .RuleFor(p => p.Price, f => Math.Round(f.Random.Decimal(5, 500), 2))
            .RuleFor(p => p.CompareAtPrice, (f, p) => f.Random.Bool(0.3f) ? Math.Round(p.Price * f.Random.Decimal(1.1m, 1.5m), 2) : null)
            .RuleFor(p => p.Sku, f => f.Commerce.Ean8())
            .RuleFor(p => p.StockQuantity, f => f.Random.Int(0, 500))
            .RuleFor(p => p.TrackInventory, f => f.Random.Bool(0.8f))
            .RuleFor(p => p.CategoryIds, f => categoryList.Count > 0 ? new List<string> { f.PickRandom(categoryList) } : new List<string>())
            .RuleFor(p => p.ImageUrls, (f, p) => includeImages 
                ? GenerateProductImages(f, p.Name, f.Random.Int(1, 4))
                : new List<string>())
            .RuleFor(p => p.IsActive, f => f.Random.Bool(0.9f))
            .RuleFor(p => p.CreatedAt, f => f.Date.Past(1));

        return faker.Generate(count);
    }

    public IEnumerable<GeneratedCustomer> GenerateCustomers(int count)
    {
        var faker = new Faker<GeneratedCustomer>()
            .RuleFor(c => c.Id, f => Guid.NewGuid().ToString())
            .RuleFor(c => c.FirstName, f => f.Name.FirstName())
            .RuleFor(c => c.LastName, f => f.Name.LastName())
            .RuleFor(c => c.Email, (f, c) => f.Internet.Email(c.FirstName, c.LastName).ToLower())
            .RuleFor(c => c.Phone, f => f.Random.Bool(0.7f) ? f.Phone.PhoneNumber() : null)
            .RuleFor(c => c.BillingAddress, f => GenerateAddress(f))
            .RuleFor(c => c.ShippingAddress, (f, c) => f.Random.Bool(0.8f) ? c.BillingAddress : GenerateAddress(f))
            .RuleFor(c => c.CreatedAt, f => f.Date.Past(2));

        return faker.Generate(count);
    }

    public IEnumerable<GeneratedOrder> GenerateOrders(int count, IEnumerable<string> customerIds, IEnumerable<string> productIds)
    {
        var customerList = customerIds.ToList();
        var productList = productIds.ToList();

        // Orders need at least one customer and one product to pick from, so either list being
        // empty returns no orders.
        if (customerList.Count == 0 || productList.Count == 0)
            return Enumerable.Empty<GeneratedOrder>();

        // The counter is local, so every call numbers from 1000 again. "D6" zero-pads:
        // "ORD-001000", "ORD-001001", and so on.
        var orderNumber = 1000;
        var statuses = new[] { "Pending", "Processing", "Shipped", "Delivered", "Cancelled" };

        var faker = new Faker<GeneratedOrder>()
            .RuleFor(o => o.Id, f => Guid.NewGuid().ToString())
            .RuleFor(o => o.OrderNumber, f => $"ORD-{orderNumber++:D6}")
            .RuleFor(o => o.CustomerId, f => f.PickRandom(customerList))
            .RuleFor(o => o.Status, f => f.PickRandom(statuses))
            .RuleFor(o => o.Items, (f, o) => GenerateOrderItems(f, productList, f.Random.Int(1, 5)))
            .RuleFor(o => o.Subtotal, (f, o) => o.Items.Sum(i => i.Total))
            .RuleFor(o => o.Tax, (f, o) => Math.Round(o.Subtotal * 0.2m, 2))
            .RuleFor(o => o.ShippingCost, f => f.PickRandom(new[] { 0m, 4.99m, 7.99m, 12.99m }))
            .RuleFor(o => o.Total, (f, o) => o.Subtotal + o.Tax + o.ShippingCost)
            .RuleFor(o => o.ShippingAddress, f => GenerateAddress(f))
            .RuleFor(o => o.CreatedAt, f => f.Date.Past(1));

        return faker.Generate(count);
    }

    public IEnumerable<GeneratedReview> GenerateReviews(int count, IEnumerable<string> productIds, IEnumerable<string> customerIds)
    {
        var productList = productIds.ToList();
        var customerList = customerIds.ToList();

        if (productList.Count == 0 || customerList.Count == 0)
            return Enumerable.Empty<GeneratedReview>();

        var faker = new Faker<GeneratedReview>()
            .RuleFor(r => r.Id, f => Guid.NewGuid().ToString())
            .RuleFor(r => r.ProductId, f => f.PickRandom(productList))
            .RuleFor(r => r.CustomerId, f => f.PickRandom(customerList))
            .RuleFor(r => r.Rating, f => f.PickRandom(new[] { 1, 2, 3, 3, 4, 4, 4, 5, 5, 5 }))
            .RuleFor(r => r.Title, (f, r) => r.Rating >= 4 
                ? f.PickRandom(new[] { "Great product!", "Highly recommend", "Excellent quality", "Love it!", "Exceeded expectations" })
                : f.PickRandom(new[] { "Okay product", "Average", "Could be better", "Not impressed", "Disappointed" }))
            .RuleFor(r => r.Content, (f, r) => f.Random.Bool(0.8f) ? f.Lorem.Paragraph(3) : null)
            .RuleFor(r => r.IsApproved, f => f.Random.Bool(0.9f))
            .RuleFor(r => r.CreatedAt, f => f.Date.Past(1));

        return faker.Generate(count);
    }

    public IEnumerable<GeneratedDiscount> GenerateDiscounts(int count)
    {
        var discountCodes = new[] { "SAVE10", "SUMMER20", "WELCOME15", "FLASH25", "VIP30", "FREEBIE", "BUNDLE", "HOLIDAY" };
        // The set is shared by every object in this Generate call, so codes are unique within one
        // call but may repeat across calls.
        var usedCodes = new HashSet<string>();

        var faker = new Faker<GeneratedDiscount>()
            .RuleFor(d => d.Id, f => Guid.NewGuid().ToString())
            .RuleFor(d => d.Code, f =>
            {
                string code;
                // Each pass picks one of the fixed codes or a random 8-character upper-case code,
                // and retries until it finds one not yet used. With more than eight discounts, the
                // fixed codes run out and only random ones can pass.
                do
                {
                    code = f.Random.Bool(0.5f) ? f.PickRandom(discountCodes) : f.Random.AlphaNumeric(8).ToUpper();
                } while (usedCodes.Contains(code));
                usedCodes.Add(code);
                return code;
            })
            .RuleFor(d => d.Type, f => f.PickRandom(new[] { "Percentage", "Fixed" }))
            .RuleFor(d => d.Value, (f, d) => d.Type == "Percentage" 
                ? f.PickRandom(new[] { 5m, 10m, 15m, 20m, 25m, 30m })
                : f.PickRandom(new[] { 5m, 10m, 15m, 20m, 50m }))
            .RuleFor(d => d.MinimumOrderAmount, f => f.Random.Bool(0.6f) ? f.PickRandom(new[] { 20m, 50m, 100m }) : null)
            .RuleFor(d => d.MaxUses, f => f.Random.Bool(0.5f) ? f.Random.Int(50, 500) : null)
            .RuleFor(d => d.UsedCount, (f, d) => d.MaxUses.HasValue ? f.Random.Int(0, d.MaxUses.Value / 2) : f.Random.Int(0, 100))
            .RuleFor(d => d.StartsAt, f => f.Date.Recent(30))
            .RuleFor(d => d.ExpiresAt, f => f.Random.Bool(0.7f) ? f.Date.Soon(90) : null)
            .RuleFor(d => d.IsActive, f => f.Random.Bool(0.8f));

        return faker.Generate(count);
    }

    public IEnumerable<GeneratedShippingMethod> GenerateShippingMethods(int count)
    {
        // The five methods are always built. Count only limits how many come back, in SortOrder
        // sequence.
        var methods = new List<GeneratedShippingMethod>
        {
            new GeneratedShippingMethod
            {
                Id = Guid.NewGuid().ToString(),
                Name = "Standard Delivery",
                Description = "Delivered within 3-5 business days",
                Price = 4.99m,
                EstimatedDaysMin = 3,
                EstimatedDaysMax = 5,
                IsActive = true,
                SortOrder = 1
            },
            new GeneratedShippingMethod
            {
                Id = Guid.NewGuid().ToString(),
                Name = "Express Delivery",
                Description = "Delivered within 1-2 business days",
                Price = 9.99m,
                EstimatedDaysMin = 1,
                EstimatedDaysMax = 2,
                IsActive = true,
                SortOrder = 2
            },
            new GeneratedShippingMethod
            {
                Id = Guid.NewGuid().ToString(),
                Name = "Next Day Delivery",
                Description = "Order before 2pm for next day delivery",
                Price = 14.99m,
                EstimatedDaysMin = 1,
                EstimatedDaysMax = 1,
                IsActive = true,
                SortOrder = 3
            },
            new GeneratedShippingMethod
            {
                Id = Guid.NewGuid().ToString(),
                Name = "Click & Collect",
                Description = "Free pickup from local store",
                Price = 0m,
                EstimatedDaysMin = 1,
                EstimatedDaysMax = 3,
                IsActive = true,
                SortOrder = 4
            },
            new GeneratedShippingMethod
            {
                Id = Guid.NewGuid().ToString(),
                Name = "International Delivery",
                Description = "Delivered within 7-14 business days",
                Price = 19.99m,
                EstimatedDaysMin = 7,
                EstimatedDaysMax = 14,
                IsActive = true,
                SortOrder = 5
            }
        };

        // Take returns the first count entries. Count 3 gives Standard, Express and Next Day; any
        // count of 5 or more gives all five; zero or less gives none.
        return methods.Take(count);
    }

    private static string HashPassword(string password)
    {
        // SHA-256 of the UTF-8 password followed by a fixed suffix, encoded as Base64. The output
        // depends only on the password, so every fake user given "Test123!" shares one hash value.
        using var sha256 = SHA256.Create();
        var bytes = Encoding.UTF8.GetBytes(password + "test-salt");
        return Convert.ToBase64String(sha256.ComputeHash(bytes));
    }

    private static GeneratedAddress GenerateAddress(Faker f)
    {
        // Line2 is filled for about 30% of addresses. State takes a county name, and Country is
        // always "GB".
        return new GeneratedAddress
        {
            Line1 = f.Address.StreetAddress(),
            Line2 = f.Random.Bool(0.3f) ? f.Address.SecondaryAddress() : null,
            City = f.Address.City(),
            State = f.Address.County(),
            PostalCode = f.Address.ZipCode(),
            Country = "GB"
        };
    }

    private static List<string> GenerateProductImages(Faker f, string productName, int count)
    {
        var images = new List<string>();
        
        for (int i = 0; i < count; i++)
        {
            // Each image draws a number from 1 to 1000 and formats it into the {0} slot of the
            // first template. Two images of one product can draw the same number.
            var seed = f.Random.Int(1, 1000);
            images.Add(string.Format(ImageServices[0], seed));
        }
        return images;
    }

    private static List<GeneratedOrderItem> GenerateOrderItems(Faker f, List<string> productIds, int count)
    {
        var items = new List<GeneratedOrderItem>();
        var usedProducts = new HashSet<string>();
        var itemCount = 0;

        // The loop ends when count items exist or every product has been used, so a list of 2
        // products caps an order at 2 items even when count is 5.
        while (itemCount < count && usedProducts.Count < productIds.Count)
        {
            var productId = f.PickRandom(productIds);
            // A repeated pick is skipped without increasing itemCount, so the loop draws again
            // until it finds an unused product.
            if (usedProducts.Contains(productId))
                continue;
            
            usedProducts.Add(productId);
            var qty = f.Random.Int(1, 5);
            // The unit price and the ProductName below are drawn fresh for the line, independent
            // of the product's own data. The line total is quantity times unit price: 3 × 12.50 =
            // 37.50.
            var unitPrice = Math.Round(f.Random.Decimal(5, 200), 2);
            
            items.Add(new GeneratedOrderItem
            {
                ProductId = productId,
                ProductName = f.Commerce.ProductName(),
                Quantity = qty,
                UnitPrice = unitPrice,
                Total = qty * unitPrice
            });
            itemCount++;
        }

        return items;
    }

    /// <summary>
    /// Starts unseeded; SetSeed swaps in a seeded instance.
    /// </summary>
    private Randomizer _randomizer = new Randomizer();

    /// <summary>
    /// Format templates for image URLs. GenerateProductImages fills the {0} slot of the first entry
    /// with a number.
    /// </summary>
    private static readonly string[] ImageServices = new[]
    {
        "https://picsum.photos/seed/{0}/400/400",
        "https://placehold.co/400x400/e2e8f0/64748b?text={1}"
    };
}
