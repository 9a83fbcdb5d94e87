using MiteRix.Core.Domain;

namespace MiteRix.Core.Observability.Contracts;

/// <summary>
/// Queue of engagement tracks awaiting server delivery.
/// </summary>
public interface IEngagementTrackQueue
{
    /// <summary>
    /// Adds a track to the queue.
    /// </summary>
    void Enqueue(Track track);

    /// <summary>
    /// Awaits delivery of all queued items, or until timeout expires.
    /// </summary>
    Task FlushAsync(TimeSpan timeout, CancellationToken cancellationToken = default);
}
