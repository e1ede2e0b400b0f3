/*
 * Describes a data reset: which entity types to remove, optional filters and preservation flags,
 * and whether to reseed afterwards. The extension class maps each entity type to a label, a
 * one-line description and an icon name for display, each through a switch whose fallback arm
 * handles values outside the declared range.
 */
namespace MelnoLia.Deployment.Admin.Models;

/// <summary>
/// Enum for selecting which entity types to reset
/// </summary>
public enum ResetableEntityType
{
    /// <summary>
    /// Explicit values keep each member's integer fixed, so reordering the declaration does not
    /// change what a stored or transmitted number means.
    /// </summary>
    Orders = 0,
    Reviews = 1,
    Transactions = 2,
    Sessions = 3,
    Customers = 4,
    Products = 5,
    Categories = 6,
    Discounts = 7,
    Inventory = 8,
    Users = 9,
    /// <summary>
    /// All is an ordinary member, so an EntityTypes list can hold it next to specific types;
    /// nothing in this model forbids that combination.
    /// </summary>
    All = 10
}

/// <summary>
/// Request to reset data in a domain
/// </summary>
public class DataResetRequest
{
    /// <summary>
    /// Starts empty, so a request built without setting it names no entity types.
    /// </summary>
    public List<ResetableEntityType> EntityTypes { get; set; } = [];
    public DateTime? CreatedAfter { get; set; }
    /// <summary>
    /// Both preservation flags default to true, so reference data and admin users are kept unless
    /// the caller turns them off.
    /// </summary>
    public bool PreserveReferenceData { get; set; } = true;
    public bool PreserveAdminUsers { get; set; } = true;
    /// <summary>
    /// Defaults to false, unlike the two preservation flags above.
    /// </summary>
    public bool ReseedAfterReset { get; set; }
    /// <summary>
    /// Looked up among the available profiles; if it is null or empty and reseeding is on, no
    /// reseed happens.
    /// </summary>
    public string? ReseedProfileId { get; set; }
}

/// <summary>
/// Extension methods for ResetableEntityType
/// </summary>
public static class ResetableEntityTypeExtensions
{
    /// <summary>
    /// A value cast from an undeclared integer, such as (ResetableEntityType)11, falls to the last
    /// arm and returns its number as text, here "11".
    /// </summary>
    public static string GetDisplayName(this ResetableEntityType type) => type switch
    {
        ResetableEntityType.Orders => "Orders",
        ResetableEntityType.Reviews => "Product Reviews",
        ResetableEntityType.Transactions => "Transactions",
        ResetableEntityType.Sessions => "User Sessions",
        ResetableEntityType.Customers => "Customers",
        ResetableEntityType.Products => "Products",
        ResetableEntityType.Categories => "Categories",
        ResetableEntityType.Discounts => "Discount Codes",
        ResetableEntityType.Inventory => "Inventory Records",
        ResetableEntityType.Users => "Users (non-admin)",
        ResetableEntityType.All => "All Data",
        _ => type.ToString()
    };

    /// <summary>
    /// Undeclared values get an empty description rather than an exception.
    /// </summary>
    public static string GetDescription(this ResetableEntityType type) => type switch
    {
        ResetableEntityType.Orders => "Remove all orders and order items. Preserves customers.",
        ResetableEntityType.Reviews => "Remove all product reviews and ratings.",
        ResetableEntityType.Transactions => "Remove all payment transaction records.",
        ResetableEntityType.Sessions => "Remove all user session and activity log data.",
        ResetableEntityType.Customers => "Remove all customers (except admin accounts).",
        ResetableEntityType.Products => "Remove all products. Preserves categories.",
        ResetableEntityType.Categories => "Remove all categories. Also removes product-category links.",
        ResetableEntityType.Discounts => "Remove all discount codes and promotions.",
        ResetableEntityType.Inventory => "Remove all inventory adjustment records.",
        ResetableEntityType.Users => "Remove all users except admin accounts.",
        ResetableEntityType.All => "Complete reset - removes all test data.",
        _ => string.Empty
    };

    /// <summary>
    /// Undeclared values fall back to the generic "delete" icon name.
    /// </summary>
    public static string GetIcon(this ResetableEntityType type) => type switch
    {
        ResetableEntityType.Orders => "receipt_long",
        ResetableEntityType.Reviews => "rate_review",
        ResetableEntityType.Transactions => "payments",
        ResetableEntityType.Sessions => "history",
        ResetableEntityType.Customers => "group",
        ResetableEntityType.Products => "inventory_2",
        ResetableEntityType.Categories => "category",
        ResetableEntityType.Discounts => "discount",
        ResetableEntityType.Inventory => "inventory",
        ResetableEntityType.Users => "person",
        ResetableEntityType.All => "delete_forever",
        _ => "delete"
    };
}
