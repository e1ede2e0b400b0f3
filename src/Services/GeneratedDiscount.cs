/*
 * A mutable discount record in which each new instance gets a fresh GUID string as its Id, a
 * "Percentage" type, zero uses and an active flag; null minimums, limits and dates leave those
 * settings unset.
 */
using MelnoLia.Deployment.Admin.Models;

namespace MelnoLia.Deployment.Admin.Services;

// =============================================================================
// GENERATED DISCOUNT MODEL
// =============================================================================

public partial class GeneratedDiscount
{
    public string Id { get; set; } = Guid.NewGuid().ToString();
    public string Code { get; set; } = string.Empty;
    public string Type { get; set; } = "Percentage";
    public decimal Value { get; set; }
    public decimal? MinimumOrderAmount { get; set; }
    public int? MaxUses { get; set; }
    public int UsedCount { get; set; }
    public DateTime? StartsAt { get; set; }
    public DateTime? ExpiresAt { get; set; }
    public bool IsActive { get; set; } = true;
}
