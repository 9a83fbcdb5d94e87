/*
 * Adds the shared observability context and the engagement track queue to the host's services.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using MiteRix.Core.Observability.Contracts;

namespace MiteRix.Core.Observability;

public static class ObservabilityServiceCollectionExtensions
{
    /// <summary>
    /// Registers the static instance, so the host and code outside it share one context.
    /// </summary>
    public static IServiceCollection AddObservabilityContext(this IServiceCollection services)
        => services.AddSingleton<IObservabilityContext>(ObservabilityContext.Instance);

    public static IServiceCollection AddEngagementTelemetry(this IServiceCollection services, IConfiguration configuration)
        => services.AddSingleton<IEngagementTrackQueue, EngagementTrackQueue>();
}
