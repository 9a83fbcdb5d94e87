using MiteRix.Core.Services.Contracts;
using MiteRix.Core.Shared.Domain;

namespace MiteRix.Core.Observability.Contracts;

#nullable enable

/// <summary>Process/session identifiers for extras and track metadata (no I/O).</summary>
public interface IObservabilityContext
{
    /// <summary>
    /// Identifies this plugin run and is always present, unlike the user ids.
    /// </summary>
    string PluginSessionId { get; }

    AuthState AuthState { get; }

    /// <summary>
    /// Null until a user is signed in.
    /// </summary>
    string? SytarexUserId { get; }
    string? SytarexToolsSessionId { get; }

    string? DistinctId { get; }

    string ApplicationTag { get; }

    string? HostVersion { get; }

    bool IsAuthenticated { get; }

    /// <summary>
    /// Copies the identifiers from the user; it also accepts null.
    /// </summary>
    void RefreshFromActiveUser(IActiveUser? activeUser);
}
