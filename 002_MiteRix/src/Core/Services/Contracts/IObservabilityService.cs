using System.Collections.Generic;

namespace MiteRix.Core.Services.Contracts
{
    /// <summary>
    /// Application-facing telemetry API (PostHog + ToolsPlatform Engagement via configured sinks).
    /// </summary>
    public interface IObservabilityService
    {
        /// <param name="properties">Additional properties; ignored if null.</param>
        /// <param name="source">Optional plugin/tool identifier for dashboards.</param>
        void TrackEvent(string eventName, IReadOnlyDictionary<string, object> properties = null, string source = null);
    }
}
