/*
 * Meets IObservabilityService by writing each event to the application logger only; nothing is
 * queued or sent over the network.
 */
using Sentry;
using Microsoft.Extensions.Configuration;
using MiteRix.Core.Shared.Domain;
using MiteRix.Core.Services.Contracts;
using Newtonsoft.Json;
using Microsoft.Extensions.Logging;

namespace MiteRix.Core.Services;

/// <summary>
/// Test/dev stub that logs observability events via the application logger
/// (no SDK transport, no outbound HTTP).
/// </summary>
public class StubObservabilityService : IObservabilityService
{
    private readonly ILogger<StubObservabilityService> _logger;
    private readonly IStateService _stateService;

    public StubObservabilityService(
        IConfiguration configuration,
        IStateService stateService,
        ILogger<StubObservabilityService> logger)
    {
        _logger = logger;
        _stateService = stateService;
        _logger.LogInformation("Setting up Stub Client");
    }

    public void TrackEvent(
        string eventName,
        IReadOnlyDictionary<string, object>? properties = null,
        string? source = null)
    {
        try
        {
            // Null properties are logged as "{}", and any other properties are serialized to JSON
            // with Newtonsoft.
            _logger.LogInformation(
                "Stub TrackEvent {EventName} source={Source} properties={Properties}",
                eventName,
                source,
                properties == null ? "{}" : JsonConvert.SerializeObject(properties));
        }
        catch (Exception e)
        {
            // Serialization errors are caught and logged here, so they don't reach the caller of
            // TrackEvent.
            _logger.LogError(e, "Could not log stub event {EventName}", eventName);
        }
    }
}
