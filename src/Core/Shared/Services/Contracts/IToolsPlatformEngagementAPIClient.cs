/*
 * Sends a batch of engagement Track items to the server in one asynchronous call.
 */
using MiteRix.Core.Domain;

namespace MiteRix.Core.Shared.Services.Contracts;

public interface IToolsPlatformEngagementAPIClient
{
    Task SendTrackAsync(IList<Track> tracks);
}
