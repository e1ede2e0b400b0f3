/*
 * Reports the outcome of a bulk delete with a count per entity type.
 */
namespace MelnoLia.Deployment.Admin.Services;

/// <summary>
/// Response of a bulk delete operation
/// </summary>
public class BulkDeleteResponse
{
    public bool Success { get; set; }
    /// <summary>
    /// Set independently of the per-type counts; this class does not sum them.
    /// </summary>
    public int TotalDeleted { get; set; }
    public int DeletedOrders { get; set; }
    public int DeletedOrderItems { get; set; }
    public int DeletedProducts { get; set; }
    public int DeletedCategories { get; set; }
    public int DeletedCustomers { get; set; }
    public int DeletedDiscounts { get; set; }
    public int DeletedShippingMethods { get; set; }
    public int DeletedReviews { get; set; }
    public string? Error { get; set; }
}
