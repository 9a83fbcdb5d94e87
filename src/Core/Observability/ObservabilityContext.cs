using MiteRix.Core.Observability.Contracts;
using MiteRix.Core.Services.Contracts;
using MiteRix.Core.Shared.Domain;

namespace MiteRix.Core.Observability;

/// <summary>
/// The one observability context of the process; the host registers this same instance.
/// </summary>
public sealed class ObservabilityContext : IObservabilityContext
{
    public static ObservabilityContext Instance { get; } = new();

    public string PluginSessionId { get; } = Guid.NewGuid().ToString();
    public AuthState AuthState { get; private set; } = AuthState.UNAUTHORIZED;
    public string SytarexUserId { get; private set; }
    public string SytarexToolsSessionId { get; private set; }
    /// <summary>
    /// The user id once signed in, else this run's session id.
    /// </summary>
    public string DistinctId => string.IsNullOrEmpty(SytarexUserId) ? PluginSessionId : SytarexUserId;
    public string ApplicationTag { get; private set; }
    public string HostVersion { get; private set; }
    public bool IsAuthenticated => AuthState == AuthState.AUTHORIZED;

    public void SetHostMetadata(string applicationTag, string hostVersion)
    {
        ApplicationTag = applicationTag;
        HostVersion = hostVersion;
    }

    public void RefreshFromActiveUser(IActiveUser activeUser)
    {
        if (activeUser == null)
            return;
        AuthState = activeUser.AuthState;
        SytarexUserId = activeUser.SytarexUserId;
        SytarexToolsSessionId = activeUser.SytarexToolsSessionId;
    }
}
