using log4net;

namespace MiteRix.Core.Observability;

/// <summary>
/// Puts the observability ids into log4net's thread context for the length of one log call.
/// </summary>
public static class ObservabilityLoggingScopeProvider
{
    private static readonly string[] Keys = { "pluginSessionId", "application", "distinctId" };

    public static void ApplyToLog4NetThreadContext()
    {
        var context = ObservabilityContext.Instance;
        ThreadContext.Properties[Keys[0]] = context.PluginSessionId;
        ThreadContext.Properties[Keys[1]] = context.ApplicationTag;
        ThreadContext.Properties[Keys[2]] = context.DistinctId;
    }

    public static void ClearLog4NetThreadContext()
    {
        foreach (var key in Keys)
            ThreadContext.Properties.Remove(key);
    }
}
