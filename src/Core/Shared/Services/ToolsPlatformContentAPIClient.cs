/*
 * Reads content from the Tools Platform: a phrase search, the root node listing, and the children
 * of a root or of a node beneath it. Each method builds a relative path, issues one GET through
 * the injected HttpClient and deserializes the body with Json.NET. None of them checks the status
 * code itself.
 */
using MiteRix.Core.Shared.Domain;
using MiteRix.Core.Shared.Services.Contracts;

using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

using Newtonsoft.Json;

using System.Web;

namespace MiteRix.Core.Shared.Services
{
	/// <summary>
	/// Client for accessing the Tools Platform Content API
	/// </summary>
	public class ToolsPlatformContentAPIClient : IToolsPlatformContentAPIClient
	{
		private HttpClient _toolsClient;
		private readonly ILogger _logger;

		public ToolsPlatformContentAPIClient(HttpClient client, ILogger<ToolsPlatformContentAPIClient> logger, IConfiguration configuration)
		{
			_toolsClient = client;
			_logger = logger;
		}

		/// <summary>
		/// Searches the Tools Platform
		/// </summary>
		public async Task<ContentNodeSearchResponse> SearchAsync(string phrase, string mode = "HYBRID", string[] rootNodeUniqueIds = null)
		{
			_logger.LogInformation("Searching for " + phrase);
			// URL encode the phrase for safe transmission
			var encodedPhrase = HttpUtility.UrlEncode(phrase);


			// Build the query string with parameters
			var query = $"search?phrase={encodedPhrase}&mode={mode}";

			// Add rootNodeUniqueIds if provided
			if (rootNodeUniqueIds != null && rootNodeUniqueIds.Length > 0)
			{
				_logger.LogInformation("Adding rootNodeUniqueIds for " + String.Join(",", rootNodeUniqueIds));
				var rootNodeIdsParam = string.Join(",", rootNodeUniqueIds);
				// Only the phrase is URL-encoded; mode and the joined IDs are appended as given.
				// ["a","b"] becomes "&rootNodeUniqueIds=a,b". A null or empty array leaves the
				// parameter out.
				query = query + "&rootNodeUniqueIds=" + rootNodeIdsParam;
			}

			// For phrase "fire doors" with the default mode, the request is
			// "search?phrase=fire+doors&mode=HYBRID", because HttpUtility encodes a space as '+'.
			var response = await _toolsClient.GetAsync(query);
			var responseBody = await response.Content.ReadAsStringAsync();
			_logger.LogInformation("Recieved response ");
			var responseStructured = JsonConvert.DeserializeObject<ContentNodeSearchResponse>(responseBody);
			_logger.LogInformation("Recieved Search Results");
			return responseStructured;
		}

		public async Task<ContentNodesResponse> GetRootNodesAsync()
		{
			// The bare path serves the root listing; GetChildNodesAsync extends the same path with
			// node IDs.
			var query = $"nodes";
			_logger.LogInformation("Getting Root Nodes");
			var response = await _toolsClient.GetAsync(query);
			var responseBody = await response.Content.ReadAsStringAsync();
			_logger.LogInformation("Recieved response ");
			var responseStructured = JsonConvert.DeserializeObject<ContentNodesResponse>(responseBody);
			_logger.LogInformation("Recieved Root Nodes Results");
			return responseStructured;
		}

		public async Task<ContentNodesResponse> GetChildNodesAsync(string rootNodeUniqueId, string? parentNodeUniqueId = null)
		{
			var query = $"nodes/{rootNodeUniqueId}";
			// A null parent requests "nodes/r1"; with parent "p2" the path becomes "nodes/r1/p2".
			// Neither ID is encoded.
			if (parentNodeUniqueId != null)
			{
				query = query + $"/{parentNodeUniqueId}";
			}
			_logger.LogInformation($"Getting children root node {rootNodeUniqueId}" + "for parent " + parentNodeUniqueId);
			var response = await _toolsClient.GetAsync(query);
			var responseBody = await response.Content.ReadAsStringAsync();
			_logger.LogInformation("Recieved response ");
			// Only one request is made, so any cursors in Next are left for the caller to follow.
			var responseStructured = JsonConvert.DeserializeObject<ContentNodesResponse>(responseBody);
			_logger.LogInformation("Recieved Chapters Results");
			return responseStructured;
		}
	}
}
