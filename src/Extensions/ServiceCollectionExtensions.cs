using Microsoft.Extensions.DependencyInjection;
using MelnoLia.Deployment.Admin.Services;

namespace MelnoLia.Deployment.Admin.Extensions;

/// <summary>
/// Extension methods for registering Deployment Admin services
/// </summary>
public static class ServiceCollectionExtensions
{
    /// <summary>
    /// Add deployment admin services to the service collection
    /// </summary>
    public static IServiceCollection AddDeploymentAdmin(this IServiceCollection services)
    {
        // Register HttpClient
        services.AddHttpClient();

        // Register test data services
        services.AddSingleton<ITestDataFactory, TestDataFactory>();
        // Scoped so each request gets its own TestDataService; the
        // factory is a singleton, so a seed set through SetSeed is shared by all requests.
        services.AddScoped<ITestDataService, TestDataService>();

        return services;
    }
}
