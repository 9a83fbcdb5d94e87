using MiteRix.Core.Domain;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace MiteRix.Core.Observability.Contracts;
#nullable enable

/// <summary>Durable-ish outbox for ToolsPlatform tracks when the API is unreachable.</summary>
public interface IEngagementTrackQueue
{
    /// <summary>
    /// Holds a track for a later send when it cannot be sent now.
    /// </summary>
    void Enqueue(Track track);

    /// <summary>Best-effort synchronous flush until empty or timeout (shutdown).</summary>
    Task FlushAsync(TimeSpan timeout, CancellationToken cancellationToken = default);
}
