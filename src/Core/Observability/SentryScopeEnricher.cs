/*
 * Turns an observability context into five Sentry tags. They are set either on the current scope
 * for all later events, or on one event.
 */
using MiteRix.Core.Observability.Contracts;
using Sentry;

namespace MiteRix.Core.Observability;

/// <summary>
/// Copies the observability context onto Sentry's scope and events as tags.
/// </summary>
public static class SentryScopeEnricher
{
    public static void ApplyScope(IObservabilityContext context)
        => SentrySdk.ConfigureScope(scope => scope.SetTags(Tags(context)));

    public static void EnrichEvent(SentryEvent sentryEvent, IObservabilityContext context)
        => sentryEvent.SetTags(Tags(context));

    public static void CaptureException(Exception exception) => SentrySdk.CaptureException(exception);

    /// <summary>
    /// Null strings become empty tags. authState is the enum name, such as UNAUTHORIZED before
    /// sign-in.
    /// </summary>
    private static Dictionary<string, string> Tags(IObservabilityContext context) => new()
    {
        ["pluginSessionId"] = context.PluginSessionId,
        ["application"] = context.ApplicationTag ?? string.Empty,
        ["hostVersion"] = context.HostVersion ?? string.Empty,
        ["authState"] = context.AuthState.ToString(),
        ["distinctId"] = context.DistinctId ?? string.Empty
    };
}
