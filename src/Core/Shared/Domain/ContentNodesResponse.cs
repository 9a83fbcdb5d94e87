namespace MiteRix.Core.Shared.Domain;

using System.Collections.Generic;

using Newtonsoft.Json;

/// <summary>
/// Response model for node requests
/// </summary>
public class ContentNodesResponse
{
	/// <summary>
	/// Nodes matching the request
	/// </summary>
	[JsonProperty(@"items", Required = Required.Default)]
	public IList<ContentNode> Items { get; set; }

	/// <summary>
	/// Cursors for pagination
	/// </summary>
	[JsonProperty(@"next", Required = Required.Default)]
	public Dictionary<string, string> Next { get; set; }
}



/// <summary>
/// Represents a content node
/// </summary>
public class ContentNode
{
	/// <summary>
	/// Internal ID of the content node
	/// </summary>
	[JsonProperty(@"id", Required = Required.Default)]
	public string Id { get; set; }

	/// <summary>
	/// Unique ID of the content node
	/// </summary>
	[JsonProperty(@"uniqueId", Required = Required.Default)]
	public string UniqueId { get; set; }

	/// <summary>
	/// Kind of the content node
	/// </summary>
	[JsonProperty(@"kind", Required = Required.Default)]
	public string Kind { get; set; }

	/// <summary>
	/// Title of the content node
	/// </summary>
	[JsonProperty(@"title", Required = Required.Default)]
	public string Title { get; set; }

	/// <summary>
	/// Ancestry of the content node
	/// </summary>
	[JsonProperty(@"ancestry", Required = Required.Default)]
	public string[] Ancestry { get; set; }

	/// <summary>
	/// Attributes of the content node
	/// </summary>
	[JsonProperty(@"attributes", Required = Required.Default)]
	public Dictionary<string, object> Attributes { get; set; }

	/// <summary>
	/// Cleaned content of the content node
	/// </summary>
	[JsonProperty(@"cleanedContent", Required = Required.Default)]
	public string CleanedContent { get; set; }

	/// <summary>
	/// Summary complex of the content node
	/// </summary>
	[JsonProperty(@"summaryComplex", Required = Required.Default)]
	public string SummaryComplex { get; set; }

	/// <summary>
	/// Keywords of the content node
	/// </summary>
	[JsonProperty(@"keywords", Required = Required.Default)]
	public string[] Keywords { get; set; }

	/// <summary>
	/// Category of the content node
	/// </summary>
	[JsonProperty(@"category", Required = Required.Default)]
	public string Category { get; set; }
}
