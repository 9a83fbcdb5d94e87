using MiteRix.Core.Domain;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MiteRix.Core.Shared.Services.Contracts
{
    /// <summary>
    /// ToolsPlatform Engagement tracks (POST /api/v1/iccknowledge-engage/tracks).
    /// </summary>
    public interface IToolsPlatformEngagementAPIClient
    {
        /// <summary>
        /// Sends a batch of tracks in one request.
        /// </summary>
        Task SendTrackAsync(IList<Track> tracks);
    }
}
