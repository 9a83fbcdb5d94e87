/*
 * Single entry point for recording a named telemetry event with optional properties and source.
 */
namespace MiteRix.Core.Services.Contracts;

public interface IObservabilityService
{
    void TrackEvent(string eventName, IReadOnlyDictionary<string, object>? properties = null, string? source = null);
}
