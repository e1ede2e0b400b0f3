/*
 * Defines deployable module bundles, a fixed catalog of five of them, and the resolution of a
 * bundle selection into module ids. Each catalog property builds a fresh ModuleBundle on every
 * access, so callers can change a returned object without altering the catalog.
 * GetModuleIdsForBundles walks RequiredBundles depth-first, so selecting a bundle pulls in the
 * modules of everything it depends on.
 */
namespace MelnoLia.Deployment.Admin.Models;

/// <summary>
/// A bundle of related modules that are deployed together
/// </summary>
public class ModuleBundle
{
    public string Id { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public string Icon { get; set; } = "extension";
    public List<string> ModuleIds { get; set; } = [];
    /// <summary>
    /// Holds bundle ids, resolved transitively by GetModuleIdsForBundles; ids not found in the
    /// catalog are skipped.
    /// </summary>
    public List<string> RequiredBundles { get; set; } = [];
    /// <summary>
    /// Only Auth sets this; nothing in this file acts on it.
    /// </summary>
    public bool IsRequired { get; set; }
    public int SortOrder { get; set; }
}

/// <summary>
/// Predefined module bundles
/// </summary>
public static class ModuleBundles
{
    public static ModuleBundle Auth => new()
    {
        Id = "auth",
        Name = "Authentication",
        Description = "Core authentication, login, and user account management",
        Icon = "lock",
        IsRequired = true,
        SortOrder = 0,
        ModuleIds = ["MelnoLia.Auth.Core", "MelnoLia.Auth.Login", "MelnoLia.Auth.MyAccount", "MelnoLia.Auth.Registration"]
    };

    public static ModuleBundle ECommerce => new()
    {
        Id = "ecommerce",
        Name = "E-Commerce",
        Description = "Product catalog, shopping cart, and order management",
        Icon = "shopping_cart",
        SortOrder = 1,
        RequiredBundles = ["auth"],
        ModuleIds = ["MelnoLia.Commerce.Admin", "MelnoLia.Commerce.Public"]
    };

    /// <summary>
    /// Lists auth even though ecommerce already requires it; the processed-bundle set makes the
    /// repeat harmless.
    /// </summary>
    public static ModuleBundle Marketplace => new()
    {
        Id = "marketplace",
        Name = "Marketplace",
        Description = "Multi-vendor marketplace with trader management",
        Icon = "storefront",
        SortOrder = 3,
        RequiredBundles = ["auth", "ecommerce"],
        ModuleIds = ["MelnoLia.Marketplace.Admin", "MelnoLia.Marketplace.Trader"]
    };

    public static ModuleBundle Email => new()
    {
        Id = "email",
        Name = "Email Management",
        Description = "Email templates and sending configuration",
        Icon = "email",
        SortOrder = 4,
        RequiredBundles = ["auth"],
        ModuleIds = ["MelnoLia.Email.Admin"]
    };

    public static ModuleBundle UserManagement => new()
    {
        Id = "usermanagement",
        Name = "User Management",
        Description = "Admin controls for managing users and roles",
        Icon = "people",
        SortOrder = 5,
        RequiredBundles = ["auth"],
        ModuleIds = ["MelnoLia.Auth.UserManagement"]
    };

    /// <summary>
    /// Each access builds five new bundles, which GetById then scans in this order.
    /// </summary>
    public static IReadOnlyList<ModuleBundle> All => [Auth, ECommerce, Marketplace, Email, UserManagement];

    /// <summary>
    /// Matches case-insensitively and returns null when no bundle has the id.
    /// </summary>
    public static ModuleBundle? GetById(string id) =>
        All.FirstOrDefault(b => b.Id.Equals(id, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// For ["marketplace"], marketplace is marked, auth adds its four modules, ecommerce finds auth
    /// done and adds two, then marketplace adds two: eight ids. Unknown ids are ignored, an empty
    /// input gives an empty list, and the list order follows the HashSet rather than the input.
    /// </summary>
    public static List<string> GetModuleIdsForBundles(IEnumerable<string> bundleIds)
    {
        var result = new HashSet<string>();
        var processedBundles = new HashSet<string>();

        void ProcessBundle(string bundleId)
        {
            if (processedBundles.Contains(bundleId)) return;
            var bundle = GetById(bundleId);
            if (bundle == null) return;

            // Marking before recursing stops a cycle in RequiredBundles from recursing forever.
            // The set compares ids case-sensitively, so "Auth" and "auth" are each walked once,
            // while the result set still drops duplicate module ids.
            processedBundles.Add(bundleId);

            foreach (var required in bundle.RequiredBundles)
            {
                ProcessBundle(required);
            }

            foreach (var moduleId in bundle.ModuleIds)
            {
                result.Add(moduleId);
            }
        }

        foreach (var bundleId in bundleIds)
        {
            ProcessBundle(bundleId);
        }

        return result.ToList();
    }
}
