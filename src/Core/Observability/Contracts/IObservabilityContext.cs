/*
 * Exposes the identity and host details attached to telemetry, such as session ids, auth state and
 * host version, and takes an IActiveUser in RefreshFromActiveUser to update the user-derived
 * values.
 */
using MiteRix.Core.Services.Contracts;
using MiteRix.Core.Shared.Domain;

namespace MiteRix.Core.Observability.Contracts;

public interface IObservabilityContext
{
    string PluginSessionId { get; }
    AuthState AuthState { get; }
    string SytarexUserId { get; }
    string SytarexToolsSessionId { get; }
    string DistinctId { get; }
    string ApplicationTag { get; }
    string HostVersion { get; }
    bool IsAuthenticated { get; }
    void RefreshFromActiveUser(IActiveUser activeUser);
}
