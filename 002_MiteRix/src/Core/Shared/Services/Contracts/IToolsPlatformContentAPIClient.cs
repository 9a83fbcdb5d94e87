using MiteRix.Core.Shared.Domain;
using System.Threading.Tasks;

namespace MiteRix.Core.Shared.Services.Contracts
{
    /// <summary>
    /// Content node queries; each returns nodes for the signed-in account.
    /// </summary>
    public interface IToolsPlatformContentAPIClient
    {
        /// <summary>Content search (SLOW, FAST, or HYBRID). Returns scored nodes with tree metadata.</summary>
        Task<ContentNodeSearchResponse> SearchAsync(string phrase, string mode = "HYBRID", string[]? rootNodeUniqueIds = null);

        /// <summary>Root nodes (no parents) for the authenticated account.</summary>
        Task<ContentNodesResponse> GetRootNodesAsync();

        /// <summary>
        /// Direct children only for a parent node. Pass root id when <paramref name="parentNodeUniqueId"/> equals it,
        /// otherwise the API returns an empty list (wrong parent/root filter use).
        /// </summary>
        Task<ContentNodesResponse> GetChildNodesAsync(string rootNodeUniqueId, string parentNodeUniqueId);
    }
}
