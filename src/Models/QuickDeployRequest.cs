/*
 * Carries the input and outcome of a quick deployment, with the nested bundle and seeding results
 * kept as separate objects.
 */
namespace MelnoLia.Deployment.Admin.Models;

/// <summary>
/// Request for quick deployment
/// </summary>
public class QuickDeployRequest
{
    public string Hostname { get; set; } = string.Empty;
    public string DisplayName { get; set; } = string.Empty;
    public string DatabaseProvider { get; set; } = "SQLite";
    /// <summary>
    /// Defaults to auth plus ecommerce, a new list per request.
    /// </summary>
    public List<string> BundleIds { get; set; } = ["auth", "ecommerce"];
    /// <summary>
    /// Nullable; the default "standard" equals the Id of TestDataProfiles.Standard.
    /// </summary>
    public string? ProfileId { get; set; } = "standard";
    public bool ActivateImmediately { get; set; } = true;
}

/// <summary>
/// Result of quick deployment
/// </summary>
public class QuickDeployResult
{
    public bool Success { get; set; }
    public string? Error { get; set; }
    public string? DomainId { get; set; }
    public string? Hostname { get; set; }
    public BundleApplyResult? BundleResult { get; set; }
    public SeedingResult? SeedingResult { get; set; }
}
