/*
 * Describes how much test data to generate: a profile combines core entity counts, optional entity
 * toggles with counts, a volume label and a random seed. Unset options fall back to the class
 * defaults, so a preset only lists what it changes. TestDataProfiles holds four presets, each
 * property building a new profile on every access.
 */
namespace MelnoLia.Deployment.Admin.Models;

/// <summary>
/// Data volume preset
/// </summary>
public enum DataVolume
{
    /// <summary>
    /// Implicit values 0, 1 and 2 in declaration order.
    /// </summary>
    Minimal,
    Standard,
    Large
}

/// <summary>
/// Profile defining what test data to generate
/// </summary>
public class TestDataProfile
{
    public string Id { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;

    public CoreEntityOptions CoreEntities { get; set; } = new();
    public OptionalEntityOptions OptionalEntities { get; set; } = new();
    /// <summary>
    /// Each preset sets Volume and its counts separately; nothing in this file derives counts from
    /// Volume.
    /// </summary>
    public DataVolume Volume { get; set; } = DataVolume.Standard;
    public bool UseRealisticData { get; set; } = true;
    /// <summary>
    /// Null by default and left unset by all four presets.
    /// </summary>
    public int? RandomSeed { get; set; }
}

/// <summary>
/// Options for core entity types (always included)
/// </summary>
public class CoreEntityOptions
{
    /// <summary>
    /// These defaults (5 users, 10 categories, 50 products, 20 customers) are what Standard and
    /// CleanSlate use, since neither sets CoreEntities.
    /// </summary>
    public int UserCount { get; set; } = 5;
    public int CategoryCount { get; set; } = 10;
    public int ProductCount { get; set; } = 50;
    public int CustomerCount { get; set; } = 20;
    /// <summary>
    /// Both flags default to true and no preset changes them.
    /// </summary>
    public bool IncludeSuperAdmin { get; set; } = true;
    public bool IncludeProductImages { get; set; } = true;
}

/// <summary>
/// Options for optional entity types
/// </summary>
public class OptionalEntityOptions
{
    /// <summary>
    /// Of these toggles, only Orders, Reviews, Discounts and Shipping are seeded; the others have no effect
    /// on SeedTestDataAsync.
    /// </summary>
    public EntityToggle Orders { get; set; } = new() { Enabled = true, Count = 100 };
    /// <summary>
    /// Disabled by default but still carrying a count of 100, as Sessions does with 50; Count is
    /// kept even when the toggle is off.
    /// </summary>
    public EntityToggle Transactions { get; set; } = new() { Enabled = false, Count = 100 };
    public EntityToggle Reviews { get; set; } = new() { Enabled = true, Count = 200 };
    public EntityToggle Sessions { get; set; } = new() { Enabled = false, Count = 50 };
    public EntityToggle Discounts { get; set; } = new() { Enabled = true, Count = 10 };
    public EntityToggle Inventory { get; set; } = new() { Enabled = true, Count = 100 };
    public EntityToggle Shipping { get; set; } = new() { Enabled = true, Count = 5 };
}

/// <summary>
/// Toggle for optional entity type with count
/// </summary>
public class EntityToggle
{
    /// <summary>
    /// Enabled and Count are independent, so a toggle can be on with a count of 0 or off with a
    /// positive count; the presets pair off with 0 except where the class defaults apply.
    /// </summary>
    public bool Enabled { get; set; }
    public int Count { get; set; }
}

/// <summary>
/// Predefined test data profiles
/// </summary>
public static class TestDataProfiles
{
    /// <summary>
    /// A new instance is built on each access.
    /// </summary>
    public static TestDataProfile Minimal => new()
    {
        Id = "minimal",
        Name = "Minimal",
        Description = "Quick setup with minimal data for basic testing",
        Volume = DataVolume.Minimal,
        CoreEntities = new CoreEntityOptions
        {
            UserCount = 2,
            CategoryCount = 5,
            ProductCount = 10,
            CustomerCount = 5
        },
        OptionalEntities = new OptionalEntityOptions
        {
            Orders = new EntityToggle { Enabled = true, Count = 10 },
            Reviews = new EntityToggle { Enabled = false, Count = 0 },
            Transactions = new EntityToggle { Enabled = false, Count = 0 },
            Sessions = new EntityToggle { Enabled = false, Count = 0 },
            Discounts = new EntityToggle { Enabled = true, Count = 3 },
            Inventory = new EntityToggle { Enabled = false, Count = 0 },
            Shipping = new EntityToggle { Enabled = true, Count = 3 }
        }
    };

    /// <summary>
    /// Sets no options, so it takes every default: 100 orders, 200 reviews, 10 discounts, 5
    /// shipping methods and 100 inventory records, with transactions and sessions off.
    /// </summary>
    public static TestDataProfile Standard => new()
    {
        Id = "standard",
        Name = "Standard Demo",
        Description = "Complete demo setup with realistic data volumes",
        Volume = DataVolume.Standard
        // Uses defaults from CoreEntityOptions and OptionalEntityOptions
    };

    /// <summary>
    /// Its Transactions, Sessions and Inventory counts are not produced by
    /// SeedTestDataAsync.
    /// </summary>
    public static TestDataProfile Large => new()
    {
        Id = "large",
        Name = "Large Dataset",
        Description = "Performance testing with large data volumes",
        Volume = DataVolume.Large,
        CoreEntities = new CoreEntityOptions
        {
            UserCount = 50,
            CategoryCount = 50,
            ProductCount = 500,
            CustomerCount = 200
        },
        OptionalEntities = new OptionalEntityOptions
        {
            Orders = new EntityToggle { Enabled = true, Count = 1000 },
            Reviews = new EntityToggle { Enabled = true, Count = 2000 },
            Transactions = new EntityToggle { Enabled = true, Count = 1000 },
            Sessions = new EntityToggle { Enabled = true, Count = 500 },
            Discounts = new EntityToggle { Enabled = true, Count = 50 },
            Inventory = new EntityToggle { Enabled = true, Count = 500 },
            Shipping = new EntityToggle { Enabled = true, Count = 10 }
        }
    };

    /// <summary>
    /// Keeps the default core counts because CoreEntities is not set; its Id is "clean", not the
    /// property name.
    /// </summary>
    public static TestDataProfile CleanSlate => new()
    {
        Id = "clean",
        Name = "Clean Slate",
        Description = "Core entities only - no orders, transactions, reviews, or sessions",
        Volume = DataVolume.Standard,
        OptionalEntities = new OptionalEntityOptions
        {
            Orders = new EntityToggle { Enabled = false, Count = 0 },
            Reviews = new EntityToggle { Enabled = false, Count = 0 },
            Transactions = new EntityToggle { Enabled = false, Count = 0 },
            Sessions = new EntityToggle { Enabled = false, Count = 0 },
            Discounts = new EntityToggle { Enabled = true, Count = 5 },
            Inventory = new EntityToggle { Enabled = false, Count = 0 },
            Shipping = new EntityToggle { Enabled = true, Count = 5 }
        }
    };

    /// <summary>
    /// Builds four new profiles per access in the order Minimal, Standard, Large, CleanSlate.
    /// </summary>
    public static IReadOnlyList<TestDataProfile> All => [Minimal, Standard, Large, CleanSlate];
}
