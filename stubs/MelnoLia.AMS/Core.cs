// Stand-in for the host platform's core, auth and product library types: only the members the module uses.
namespace MelnoLia.Core.Constants
{
    public static class AuthConstants
    {
        /// <summary>The password every generated test user gets.</summary>
        public const string TestDataPassword = "Test123!";
    }
}

namespace MelnoLia.Auth.Core.Services
{
    public interface ISilverAuthenticationStateProvider
    {
        Task<string?> GetAccessTokenAsync();
    }
}

namespace MelnoLia.ModuleRepository.Models
{
    /// <summary>A product of the library: a set of modules deployed together.</summary>
    public class ProductPackage
    {
        public string Id { get; set; } = "";
        public string Name { get; set; } = "";
        public string Version { get; set; } = "";
        public string? Description { get; set; }
        public string Author { get; set; } = "";
        public string? Icon { get; set; }
        public string? Category { get; set; }
        public string[]? Tags { get; set; }
        public ProductModule[] Modules { get; set; } = [];
    }

    /// <summary>A module of a product; the module's pages read only how many there are.</summary>
    public class ProductModule
    {
    }
}
