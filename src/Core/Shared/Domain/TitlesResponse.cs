namespace MiteRix.Core.Shared.Domain;

using System.Collections.Generic;

using Newtonsoft.Json;

/// <summary>
/// Response model for title requests
/// </summary>
public class TitlesResponse
{
	/// <summary>
	/// Titles matching the request
	/// </summary>
	[JsonProperty(@"titles", Required = Required.Default)]
	public IList<Title> Titles { get; set; }
}


/// <summary>
/// Represents a title
/// </summary>
public class Title
{
	/// <summary>
	/// Short code of the title
	/// </summary>
	[JsonProperty(@"shortCode", Required = Required.Default)]
	public string ShortCode { get; set; }

	/// <summary>
	/// Printing of the title
	/// </summary>
	[JsonProperty(@"printing", Required = Required.Default)]
	public string Printing { get; set; }

	/// <summary>
	/// Title of the title
	/// </summary>
	[JsonProperty(@"title", Required = Required.Default)]
	public string TitleOfTitle { get; set; }

	/// <summary>
	/// URI of the title
	/// </summary>
	[JsonProperty(@"uri", Required = Required.Default)]
	public IList<string> URI { get; set; }

	/// <summary>
	/// Kind of the title
	/// </summary>
	[JsonProperty(@"entityKind", Required = Required.Default)]
	public string Kind { get; set; }

}
