namespace MelnoLia.Deployment.Admin.Models;

/// <summary>
/// Type of seeding operation
/// </summary>
public enum SeedingOperation
{
    Seed,
    Reset,
    PartialReset,
    BundleApply
}

/// <summary>
/// Current seeding status for a domain
/// </summary>
public class SeedingStatus
{
    public string DomainId { get; set; } = string.Empty;
    public bool HasBeenSeeded { get; set; }
    public DateTime? LastSeedDate { get; set; }
    public string? LastProfileUsed { get; set; }
    public Dictionary<string, int> CurrentEntityCounts { get; set; } = [];
    public List<SeedingHistoryEntry> History { get; set; } = [];
    public List<string> EnabledBundles { get; set; } = [];
}

/// <summary>
/// Historical record of seeding operations
/// </summary>
public class SeedingHistoryEntry
{
    public DateTime Date { get; set; }
    public SeedingOperation Operation { get; set; }
    public string? ProfileId { get; set; }
    public Dictionary<string, int> EntitiesAffected { get; set; } = [];
    public bool Success { get; set; }
    public string? Error { get; set; }
    public TimeSpan Duration { get; set; }
}
