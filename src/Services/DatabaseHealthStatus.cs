namespace MelnoLia.Deployment.Admin.Services;

/// <summary>
/// Health status of a domain database
/// </summary>
public partial class DatabaseHealthStatus
{
    /// <summary>
    /// Set by a connection check that can fail, in which case Error carries the message and the
    /// Exist flags stay false.
    /// </summary>
    public bool CanConnect { get; set; }
    public bool OrderItemsExist { get; set; }
    public bool ProductsExist { get; set; }
    public bool CategoriesExist { get; set; }
    public bool CustomersExist { get; set; }
    public string? Error { get; set; }
}
