/*
 * Result objects for seeding, reset and bundle application, each with a success flag, an error
 * text and static factories for the common outcomes.
 */
namespace MelnoLia.Deployment.Admin.Models;

/// <summary>
/// Result of seeding operation
/// </summary>
public class SeedingResult
{
    public bool Success { get; set; }
    public string? Error { get; set; }
    public Dictionary<string, int> EntitiesCreated { get; set; } = [];
    public TimeSpan Duration { get; set; }
    public string? ProfileUsed { get; set; }
    /// <summary>
    /// Set when the object is constructed, so both factories stamp the moment the result was
    /// created, in UTC.
    /// </summary>
    public DateTime SeedDate { get; set; } = DateTime.UtcNow;

    /// <summary>
    /// Leaves EntitiesCreated empty, Duration zero and ProfileUsed null.
    /// </summary>
    public static SeedingResult Failed(string error) => new()
    {
        Success = false,
        Error = error
    };

    /// <summary>
    /// Stores the given dictionary reference itself, so later changes by the caller show through.
    /// </summary>
    public static SeedingResult Succeeded(Dictionary<string, int> entities, TimeSpan duration, string profileId) => new()
    {
        Success = true,
        EntitiesCreated = entities,
        Duration = duration,
        ProfileUsed = profileId
    };
}

/// <summary>
/// Result of reset operation
/// </summary>
public class ResetResult
{
    public bool Success { get; set; }
    public string? Error { get; set; }
    public Dictionary<string, int> EntitiesDeleted { get; set; } = [];
    public TimeSpan Duration { get; set; }

    public static ResetResult Failed(string error) => new()
    {
        Success = false,
        Error = error
    };

    public static ResetResult Succeeded(Dictionary<string, int> entities, TimeSpan duration) => new()
    {
        Success = true,
        EntitiesDeleted = entities,
        Duration = duration
    };
}

/// <summary>
/// Result of module bundle application
/// </summary>
public class BundleApplyResult
{
    public bool Success { get; set; }
    public string? Error { get; set; }
    public List<string> EnabledModules { get; set; } = [];
    public List<string> DisabledModules { get; set; } = [];

    /// <summary>
    /// The only factory here; a successful result is built by setting the properties directly.
    /// </summary>
    public static BundleApplyResult Failed(string error) => new()
    {
        Success = false,
        Error = error
    };
}
