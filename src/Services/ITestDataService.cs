using MelnoLia.Deployment.Admin.Models;

namespace MelnoLia.Deployment.Admin.Services;

/// <summary>
/// Service for test data seeding and reset operations
/// </summary>
public interface ITestDataService
{
    /// <summary>
    /// Seed test data using the specified profile
    /// </summary>
    Task<SeedingResult> SeedTestDataAsync(string domainId, TestDataProfile profile, CancellationToken ct = default);

    /// <summary>
    /// Reset data based on the specified options
    /// </summary>
    Task<ResetResult> ResetDataAsync(string domainId, DataResetRequest request, CancellationToken ct = default);

    /// <summary>
    /// Get available test data profiles
    /// </summary>
    IReadOnlyList<TestDataProfile> GetAvailableProfiles();

    /// <summary>
    /// Get available module bundles
    /// </summary>
    IReadOnlyList<ModuleBundle> GetAvailableBundles();

    /// <summary>
    /// Get seeding status for a domain
    /// </summary>
    Task<SeedingStatus> GetSeedingStatusAsync(string domainId);

    /// <summary>
    /// Apply module bundles to a domain
    /// </summary>
    Task<BundleApplyResult> ApplyModuleBundlesAsync(string domainId, IEnumerable<string> bundleIds);

    /// <summary>
    /// Quick deploy - create domain with specified configuration
    /// </summary>
    Task<QuickDeployResult> QuickDeployAsync(QuickDeployRequest request, CancellationToken ct = default);

    /// <summary>
    /// Get entity counts for a domain
    /// </summary>
    Task<Dictionary<string, int>> GetEntityCountsAsync(string domainId);

    /// <summary>
    /// Check if domain has any test data
    /// </summary>
    Task<bool> HasTestDataAsync(string domainId);
}
