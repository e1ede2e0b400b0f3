/*
 * Declares a generator of fake seed data and the plain classes it returns. The generation methods
 * take ids of entities generated earlier, so a caller must produce categories before products, and
 * customers and products before orders and reviews, passing their Id values along. SetSeed fixes
 * the randomness for later calls. The entity classes carry defaults such as new GUID ids, active
 * and confirmed flags and status strings, so a generator only needs to fill in the varying fields.
 */
using Bogus;
using MelnoLia.Core.Constants;
using MelnoLia.Deployment.Admin.Models;

namespace MelnoLia.Deployment.Admin.Services;

/// <summary>
/// Factory for creating test data using Bogus faker library
/// </summary>
public interface ITestDataFactory
{
    /// <summary>
    /// Affects generation calls made after it; none of the Generate methods takes a seed of its
    /// own.
    /// </summary>
    void SetSeed(int seed);
    IEnumerable<GeneratedUser> GenerateUsers(int count, bool includeSuperAdmin);
    IEnumerable<GeneratedCategory> GenerateCategories(int count);
    /// <summary>
    /// Takes category ids rather than category objects, so products refer to categories only
    /// through their CategoryIds list.
    /// </summary>
    IEnumerable<GeneratedProduct> GenerateProducts(int count, IEnumerable<string> categoryIds, bool includeImages);
    IEnumerable<GeneratedCustomer> GenerateCustomers(int count);
    /// <summary>
    /// Needs customer and product ids from earlier calls; each order embeds its items in Items.
    /// </summary>
    IEnumerable<GeneratedOrder> GenerateOrders(int count, IEnumerable<string> customerIds, IEnumerable<string> productIds);
    IEnumerable<GeneratedReview> GenerateReviews(int count, IEnumerable<string> productIds, IEnumerable<string> customerIds);
    IEnumerable<GeneratedDiscount> GenerateDiscounts(int count);
    IEnumerable<GeneratedShippingMethod> GenerateShippingMethods(int count);
}

// Generated entity classes
public class GeneratedUser
{
    /// <summary>
    /// A new GUID string is assigned on construction, so ids differ between runs even when SetSeed
    /// fixes the faked values, unless the generator overwrites them.
    /// </summary>
    public string Id { get; set; } = Guid.NewGuid().ToString();
    public string Email { get; set; } = string.Empty;
    public string Username { get; set; } = string.Empty;
    public List<string> Roles { get; set; } = [];
    public DateTime CreatedAt { get; set; }
    public string DisplayName { get; set; } = string.Empty;
    public string FirstName { get; set; } = string.Empty;
    public string LastName { get; set; } = string.Empty;
    /// <summary>
    /// Defaults to a shared test password constant rather than a per-user value.
    /// </summary>
    public string PasswordHash { get; set; } = AuthConstants.TestDataPassword;
    public bool EmailConfirmed { get; set; } = true;
    public bool IsActive { get; set; } = true;
    /// <summary>
    /// CreatedAt and CreatedUtc are separate properties; nothing here keeps them equal.
    /// </summary>
    public DateTime CreatedUtc { get; set; }
}

public class GeneratedCategory
{
    public string Id { get; set; } = Guid.NewGuid().ToString();
    public string Name { get; set; } = string.Empty;
    public string Slug { get; set; } = string.Empty;
    public string? Description { get; set; }
    public string? ParentId { get; set; }
    public bool IsActive { get; set; } = true;
    public int SortOrder { get; set; }
    public DateTime CreatedUtc { get; set; }
}

public class GeneratedProduct
{
    public string Id { get; set; } = Guid.NewGuid().ToString();
    public string Sku { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string Slug { get; set; } = string.Empty;
    public string? Description { get; set; }
    public string? ShortDescription { get; set; }
    /// <summary>
    /// Starts empty, so a product has no images unless the generator adds URLs.
    /// </summary>
    public List<string> ImageUrls { get; set; } = [];
    public DateTime CreatedAt { get; set; }
    public decimal Price { get; set; }
    /// <summary>
    /// Nullable, unlike Price, so a product may have no comparison price.
    /// </summary>
    public decimal? CompareAtPrice { get; set; }
    public int StockQuantity { get; set; }
    public decimal? Weight { get; set; }
    public bool IsActive { get; set; } = true;
    public bool IsFeatured { get; set; }
    public bool TrackInventory { get; set; } = true;
    public DateTime CreatedUtc { get; set; }
    public List<string> CategoryIds { get; set; } = [];
}

public class GeneratedCustomer
{
    public string Id { get; set; } = Guid.NewGuid().ToString();
    public string Email { get; set; } = string.Empty;
    public string FirstName { get; set; } = string.Empty;
    public string LastName { get; set; } = string.Empty;
    public string? CompanyName { get; set; }
    public string? PhoneNumber { get; set; }
    /// <summary>
    /// PhoneNumber and Phone are separate nullable fields and both start null.
    /// </summary>
    public string? Phone { get; set; }
    public GeneratedAddress? BillingAddress { get; set; }
    public GeneratedAddress? ShippingAddress { get; set; }
    /// <summary>
    /// Nullable, so a customer need not be linked to a user.
    /// </summary>
    public string? UserId { get; set; }
    public bool EmailVerified { get; set; } = true;
    public DateTime CreatedAt { get; set; }
}

public class GeneratedOrder
{
    public string Id { get; set; } = Guid.NewGuid().ToString();
    public string OrderNumber { get; set; } = string.Empty;
    public string CustomerId { get; set; } = string.Empty;
    public string FirstName { get; set; } = string.Empty;
    public string LastName { get; set; } = string.Empty;
    public string Email { get; set; } = string.Empty;
    /// <summary>
    /// Billing data is stored as flat strings while ShippingAddress uses GeneratedAddress.
    /// </summary>
    public string BillingAddress { get; set; } = string.Empty;
    public string BillingCity { get; set; } = string.Empty;
    public string BillingPostalCode { get; set; } = string.Empty;
    public string BillingCountry { get; set; } = string.Empty;
    public decimal Subtotal { get; set; }
    public decimal TaxRate { get; set; }
    public decimal TaxAmount { get; set; }
    /// <summary>
    /// TaxAmount and Tax are separate fields; this class does not keep them in step.
    /// </summary>
    public decimal Tax { get; set; }
    public GeneratedAddress? ShippingAddress { get; set; }
    public decimal ShippingCost { get; set; }
    public decimal Total { get; set; }
    /// <summary>
    /// Defaults to "USD", as Status defaults to "Created", unless the generator sets them.
    /// </summary>
    public string Currency { get; set; } = "USD";
    public string Status { get; set; } = "Created";
    public DateTime CreatedAt { get; set; }
    public List<GeneratedOrderItem> Items { get; set; } = [];
}

public class GeneratedOrderItem
{
    public string Id { get; set; } = Guid.NewGuid().ToString();
    public string ProductId { get; set; } = string.Empty;
    public string Sku { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string ProductName { get; set; } = string.Empty;
    public int Quantity { get; set; }
    public decimal UnitPrice { get; set; }
    /// <summary>
    /// TotalPrice and Total are separate; neither is computed from Quantity and UnitPrice here.
    /// </summary>
    public decimal TotalPrice { get; set; }
    public decimal Total { get; set; }
}

public class GeneratedReview
{
    public string Id { get; set; } = Guid.NewGuid().ToString();
    public string ProductId { get; set; } = string.Empty;
    public string? CustomerId { get; set; }
    public string? UserId { get; set; }
    public string ReviewerName { get; set; } = string.Empty;
    public string ReviewerEmail { get; set; } = string.Empty;
    public int Rating { get; set; }
    public string? Title { get; set; }
    public string Content { get; set; } = string.Empty;
    /// <summary>
    /// Status defaults to "Approved" while IsApproved defaults to false; the class does not link
    /// the two.
    /// </summary>
    public string Status { get; set; } = "Approved";
    public bool IsApproved { get; set; }
    public DateTime CreatedAt { get; set; }
}

public partial class GeneratedDiscount
{
    public string? Description { get; set; }
    public string DiscountType { get; set; } = "Percentage";
    public decimal DiscountValue { get; set; }
    public int CurrentUses { get; set; }
    public DateTime StartsUtc { get; set; }
    /// <summary>
    /// Nullable, so a discount can have no expiry; StartsUtc has no default and starts at
    /// DateTime.MinValue.
    /// </summary>
    public DateTime? ExpiresUtc { get; set; }
}

public class GeneratedShippingMethod
{
    public string Id { get; set; } = Guid.NewGuid().ToString();
    public string Name { get; set; } = string.Empty;
    public string? Description { get; set; }
    public decimal BaseCost { get; set; }
    public decimal Price { get; set; }
    public int MinDeliveryDays { get; set; }
    public int MaxDeliveryDays { get; set; }
    /// <summary>
    /// The nullable estimate pair sits beside the non-nullable Min/MaxDeliveryDays; the class keeps
    /// no relation between them, nor between BaseCost and Price.
    /// </summary>
    public int? EstimatedDaysMin { get; set; }
    public int? EstimatedDaysMax { get; set; }
    public int SortOrder { get; set; }
    public bool IsActive { get; set; } = true;
}

public class GeneratedAddress
{
    public string Line1 { get; set; } = string.Empty;
    /// <summary>
    /// Line2 is the only optional field; the rest default to empty strings.
    /// </summary>
    public string? Line2 { get; set; }
    public string City { get; set; } = string.Empty;
    public string State { get; set; } = string.Empty;
    public string PostalCode { get; set; } = string.Empty;
    public string Country { get; set; } = string.Empty;
}
