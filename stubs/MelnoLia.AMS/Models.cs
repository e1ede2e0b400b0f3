// Stand-in for the host platform's module models: only the members the module uses.
using Microsoft.Extensions.Logging;

namespace MelnoLia.AMS.Models;

public class ModuleContext
{
    public ILoggerFactory LoggerFactory { get; set; } = default!;
}

public enum EndPointType
{
    AdminPage
}

/// <summary>A page a module offers; the host's menu lists those VisibleInMenu, by Order.</summary>
public class ModuleEndPoint
{
    public string Text { get; set; } = "";
    public string Path { get; set; } = "";
    public string Icon { get; set; } = "";
    public EndPointType Type { get; set; }
    public bool Anonymous { get; set; }
    public string Roles { get; set; } = "";
    public int Order { get; set; }
    public bool VisibleInMenu { get; set; }
    public bool IsPlatformAdminOnly { get; set; }
}

public class ModuleWidget
{
}
