/*
 * Collects engagement tracks from any thread and sends them to the engagement API in batches of up
 * to 50, two seconds after a send is scheduled. FlushAsync drains what is left against a deadline.
 * The _sendScheduled flag lets one delayed send be pending at a time. The _sending semaphore keeps
 * the timed send and a flush from sending at once.
 */
using System.Collections.Concurrent;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using MiteRix.Core.Domain;
using MiteRix.Core.Observability.Contracts;
using MiteRix.Core.Shared.Services.Contracts;

namespace MiteRix.Core.Observability;

/// <summary>
/// Holds tracks and sends them in batches a short while after the first one arrives; a batch that
/// fails goes back into the queue for the next send or flush.
/// </summary>
public sealed class EngagementTrackQueue : IEngagementTrackQueue
{
    private const int BatchSize = 50;
    private static readonly TimeSpan SendDelay = TimeSpan.FromSeconds(2);

    private readonly ConcurrentQueue<Track> _tracks = new();
    private readonly SemaphoreSlim _sending = new(1, 1);
    private readonly IServiceScopeFactory _scopeFactory;
    private readonly ILogger<EngagementTrackQueue> _logger;
    private int _sendScheduled;

    public EngagementTrackQueue(IServiceScopeFactory scopeFactory, ILogger<EngagementTrackQueue> logger)
    {
        _scopeFactory = scopeFactory;
        _logger = logger;
    }

    public void Enqueue(Track track)
    {
        _tracks.Enqueue(track);
        // Only the enqueue that flips the flag from 0 to 1 schedules a send. The flag is cleared
        // before sending, so a track that arrives during a send schedules the next one.
        if (Interlocked.Exchange(ref _sendScheduled, 1) == 0)
        {
            _ = Task.Delay(SendDelay).ContinueWith(_ =>
            {
                Interlocked.Exchange(ref _sendScheduled, 0);
                return SendQueuedAsync();
            }).Unwrap();
        }
    }

    public async Task FlushAsync(TimeSpan timeout, CancellationToken cancellationToken = default)
    {
        var deadline = DateTime.UtcNow + timeout;
        // Stops when the queue is empty, the deadline passes or the token is cancelled. After a
        // failed send it waits 200 ms before trying again.
        while (!_tracks.IsEmpty && DateTime.UtcNow < deadline && !cancellationToken.IsCancellationRequested)
        {
            if (!await SendQueuedAsync())
                await Task.Delay(200);
        }
    }

    private async Task<bool> SendQueuedAsync()
    {
        await _sending.WaitAsync();
        try
        {
            while (!_tracks.IsEmpty)
            {
                var batch = new List<Track>();
                while (batch.Count < BatchSize && _tracks.TryDequeue(out var track))
                    batch.Add(track);
                try
                {
                    // Each batch resolves the API client in its own scope, which is disposed after
                    // the send.
                    using var scope = _scopeFactory.CreateScope();
                    await scope.ServiceProvider.GetRequiredService<IToolsPlatformEngagementAPIClient>().SendTrackAsync(batch);
                }
                catch (Exception ex)
                {
                    _logger.LogWarning(ex, "Could not send {Count} engagement tracks; kept for a later try", batch.Count);
                    // Failed tracks go to the back of the queue, behind any that came in
                    // meanwhile. The send then stops, so a flush can wait and retry.
                    foreach (var track in batch)
                        _tracks.Enqueue(track);
                    return false;
                }
            }
            return true;
        }
        finally
        {
            _sending.Release();
        }
    }
}
