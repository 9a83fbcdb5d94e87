/*
 * Turns engagement events into Track records and hands them to a queue; this class sends nothing
 * itself. Each TrackEvent first refreshes the shared observability context from the active user.
 * It then builds a record from context values, such as distinct id, session ids, auth state and
 * application tag, merged with the caller's properties. Errors while building or queueing a record
 * are logged, not thrown.
 */
using Sentry;
using Microsoft.Extensions.Configuration;
using MiteRix.Core.Services.Contracts;
using MiteRix.Core.Observability.Contracts;
using MiteRix.Core.Domain;
using Microsoft.Extensions.Logging;

namespace MiteRix.Core.Services;

/// <summary>
/// Enqueues anonymous engagement milestones for the engagement-api pipeline.
/// </summary>
public class EngagementObservabilityService : IObservabilityService
{
    private readonly ILogger<EngagementObservabilityService> _logger;
    private readonly IStateService _stateService;
    private readonly IObservabilityContext _observabilityContext;
    private readonly IEngagementTrackQueue _trackQueue;

    public EngagementObservabilityService(
        IConfiguration configuration,
        IStateService stateService,
        IObservabilityContext observabilityContext,
        IEngagementTrackQueue trackQueue,
        ILogger<EngagementObservabilityService> logger)
    {
        _logger = logger;
        _logger.LogInformation("Setting up Engagement Observability Service");

        _stateService = stateService;
        _observabilityContext = observabilityContext;
        _trackQueue = trackQueue;

        // The null-conditional skips the refresh when there is no state service or user, and the
        // context keeps whatever values it already had.
        if (_stateService?.ActiveUser != null)
        {
            _observabilityContext.RefreshFromActiveUser(_stateService.ActiveUser);
        }
    }

    public void TrackEvent(
        string eventName,
        IReadOnlyDictionary<string, object>? properties = null,
        string? source = null)
    {
        // Null, empty or whitespace names are dropped silently and nothing is queued.
        if (string.IsNullOrWhiteSpace(eventName))
        {
            return;
        }

        RefreshUserContext();
        // The event name is used as both the message and the category.
        EnqueueTrack(eventName, eventName, source, properties);
    }

    private void RefreshUserContext()
    {
        if (_stateService?.ActiveUser != null)
        {
            _observabilityContext.RefreshFromActiveUser(_stateService.ActiveUser);
        }
    }

    private void EnqueueTrack(
        string message,
        string category,
        string? source,
        IReadOnlyDictionary<string, object>? properties)
    {
        try
        {
            // Each record gets a new GUID, so two calls with the same event name still yield
            // distinct records.
            var track = new Track
            {
                Category = category,
                Message = message,
                DistinctId = _observabilityContext.DistinctId,
                TimeRecorded = DateTime.UtcNow,
                UniqueId = Guid.NewGuid().ToString(),
                Source = source ?? BuildDefaultSource(),
                Data = BuildTrackData(properties)
            };

            _trackQueue.Enqueue(track);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Could not enqueue engagement event {EventName}", message);
        }
    }

    private string BuildDefaultSource()
    {
        if (string.IsNullOrEmpty(_observabilityContext.ApplicationTag))
        {
            // With no application tag the source falls back to "MiteRix", e.g. "MiteRix:2024.1".
            return $"MiteRix:{_observabilityContext.HostVersion}";
        }

        // With a tag and host version, e.g. "Revit" and "2024", the source becomes "Revit:2024".
        return $"{_observabilityContext.ApplicationTag}:{_observabilityContext.HostVersion}";
    }

    private Dictionary<string, object> BuildTrackData(
        IReadOnlyDictionary<string, object>? properties)
    {
        // Context keys go in first; a caller property with the same key, such as "authState", then
        // replaces the context value. "application" is set even when the tag is null or empty.
        var data = new Dictionary<string, object>
        {
            ["pluginSessionId"] = _observabilityContext.PluginSessionId,
            ["authState"] = _observabilityContext.AuthState.ToString(),
            ["application"] = _observabilityContext.ApplicationTag
        };

        // The tools session id is added only when it is non-empty.
        if (!string.IsNullOrEmpty(_observabilityContext.SytarexToolsSessionId))
        {
            data["sytarexToolsSessionId"] = _observabilityContext.SytarexToolsSessionId;
        }

        if (properties != null)
        {
            foreach (var kvp in properties)
            {
                // The indexer is used instead of Add, so duplicate keys overwrite rather than
                // throw.
                data[kvp.Key] = kvp.Value;
            }
        }

        return data;
    }
}
