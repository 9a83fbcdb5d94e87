using MiteRix.Core.Shared.Domain;

namespace MiteRix.Core.Shared.Services.Contracts;

public interface IToolsPlatformContentAPIClient
{
    /// <summary>
    /// Search content nodes by phrase. Pass rootNodeUniqueIds to scope the search.
    /// </summary>
    Task<ContentNodeSearchResponse> SearchAsync(string phrase, string mode = "HYBRID", string[] rootNodeUniqueIds = null);

    /// <summary>Return root-level content nodes.</summary>
    Task<ContentNodesResponse> GetRootNodesAsync();

    /// <summary>Return direct children of a content node within a root context.</summary>
    Task<ContentNodesResponse> GetChildNodesAsync(string rootNodeUniqueId, string parentNodeUniqueId);
}
