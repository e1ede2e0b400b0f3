/*
 * Describes a deployment administration module that is visible only to platform admins, and adds
 * seven admin pages under /admin/deployment. EndPoints starts empty and is filled only by
 * InitializeAsync, so it holds nothing until that method has run. No other state or services are
 * kept.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using MelnoLia.AMS.Interfaces;
using MelnoLia.AMS.Models;

namespace MelnoLia.Deployment.Admin;

public class DeploymentAdminModule : IAppModule
{
    public string Name { get; set; } = "Deployment Admin";
    /// <summary>
    /// A new Version instance is built on every read, but its value is always 1.0.0.
    /// </summary>
    public System.Version Version => new System.Version(1, 0, 0);
    public string Description => "Configure MelnoLia deployment mode, products, and domain profiles";
    public bool Enabled { get; set; } = true;
    public string Icon { get; set; } = "dns";
    /// <summary>
    /// Dependencies stays empty, so this module declares no other module it needs.
    /// </summary>
    public List<string> Dependencies { get; } = new();
    public List<ModuleEndPoint> EndPoints { get; } = new();
    public List<ModuleWidget> Widgets { get; } = new();
    public IModuleSearchProvider? SearchProvider => null;
    public IModuleTest? Tests => null;
    public bool IsPlatformAdminOnly => true;

    /// <summary>
    /// Each call appends seven endpoints without clearing the list first, so a second call would
    /// leave fourteen entries.
    /// </summary>
    public async Task InitializeAsync(ModuleContext context)
    {
        var logger = context.LoggerFactory.CreateLogger<DeploymentAdminModule>();
        logger.LogInformation("Initializing Deployment Admin v{Version}", Version);

        // Every entry here requires the SuperAdmin role, disallows anonymous access and is flagged
        // platform-admin-only. Order values 900 to 906 keep the seven pages next to each other in
        // that sequence.
        EndPoints.Add(new ModuleEndPoint
        {
            Text = "Deployment",
            Path = "/admin/deployment",
            Icon = "dns",
            Type = EndPointType.AdminPage,
            Anonymous = false,
            Roles = "SuperAdmin",
            Order = 900,
            VisibleInMenu = true,
            IsPlatformAdminOnly = true
        });

        EndPoints.Add(new ModuleEndPoint
        {
            Text = "Products",
            Path = "/admin/deployment/products",
            Icon = "inventory_2",
            Type = EndPointType.AdminPage,
            Anonymous = false,
            Roles = "SuperAdmin",
            Order = 901,
            VisibleInMenu = true,
            IsPlatformAdminOnly = true
        });

        EndPoints.Add(new ModuleEndPoint
        {
            Text = "Domains",
            Path = "/admin/deployment/domains",
            Icon = "language",
            Type = EndPointType.AdminPage,
            Anonymous = false,
            Roles = "SuperAdmin",
            Order = 902,
            VisibleInMenu = true,
            IsPlatformAdminOnly = true
        });

        // This page is kept out of the menu because its {id} route segment needs a specific domain
        // identifier, unlike the fixed menu paths.
        EndPoints.Add(new ModuleEndPoint
        {
            Text = "Edit Domain",
            Path = "/admin/deployment/domains/{id}",
            Icon = "edit",
            Type = EndPointType.AdminPage,
            Anonymous = false,
            Roles = "SuperAdmin",
            Order = 903,
            VisibleInMenu = false,
            IsPlatformAdminOnly = true
        });

        EndPoints.Add(new ModuleEndPoint
        {
            Text = "Platform Settings",
            Path = "/admin/deployment/platform",
            Icon = "settings",
            Type = EndPointType.AdminPage,
            Anonymous = false,
            Roles = "SuperAdmin",
            Order = 904,
            VisibleInMenu = true,
            IsPlatformAdminOnly = true
        });

        EndPoints.Add(new ModuleEndPoint
        {
            Text = "Test Data",
            Path = "/admin/deployment/test-data",
            Icon = "science",
            Type = EndPointType.AdminPage,
            Anonymous = false,
            Roles = "SuperAdmin",
            Order = 905,
            VisibleInMenu = true,
            IsPlatformAdminOnly = true
        });

        // This page is also hidden from the menu, since its path nests under a specific domain's
        // {id}.
        EndPoints.Add(new ModuleEndPoint
        {
            Text = "Domain Test Data",
            Path = "/admin/deployment/domains/{id}/test-data",
            Icon = "science",
            Type = EndPointType.AdminPage,
            Anonymous = false,
            Roles = "SuperAdmin",
            Order = 906,
            VisibleInMenu = false,
            IsPlatformAdminOnly = true
        });

        // Awaiting an already completed task keeps the method async without doing any real
        // asynchronous work.
        await Task.CompletedTask;
        // After one call on a fresh instance, the logged count is 7.
        logger.LogInformation("Deployment Admin initialized with {Count} endpoints", EndPoints.Count);
    }

    /// <summary>
    /// There is nothing to release, and the endpoint list is left as it is.
    /// </summary>
    public Task DisposeAsync() => Task.CompletedTask;
}
