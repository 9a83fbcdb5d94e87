/*
 * Defines projects, their sites, and the code titles a project refers to. A Project maps title
 * entries by string key in CodeSet, and a code search result also points back to a Title.
 * AttachmentResponse wraps one Attachment under an "attachment" key.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using MiteRix.Core.Shared.Domain;

namespace MiteRix.Core.Domain;

public enum ProjectType
{
	Standard,
	FirstPartyApplication,
	ThirdPartyApplication
}

public class Site
{
	[JsonProperty("street")] public string? Street { get; set; }
	[JsonProperty("city")] public string? City { get; set; }
	[JsonProperty("state")] public string? State { get; set; }
	[JsonProperty("zip")] public string? Zip { get; set; }
}

public class Title
{
	[JsonProperty("magentoId")] public string MagentoId { get; set; }

    [JsonProperty("xmlId")] public string XmlId { get; set; }
	[JsonProperty("contentNodeUniqueId")] public string ContentNodeUniqueId { get; set; }
	/// <summary>
	/// Year, AccessLevel and Order are non-nullable ints: a missing key leaves 0, and a JSON null
	/// fails to deserialize.
	/// </summary>
	[JsonProperty("year")] public int Year { get; set; }
	[JsonProperty("name")] public string Name { get; set; }

	[JsonProperty("discipline")] public string Discipline { get; set; }
	[JsonProperty("jurisdiction")] public string Jurisdiction { get; set; }
	[JsonProperty("description")] public string Description { get; set; }
	[JsonProperty("format")] public string Format { get; set; }
	[JsonProperty("accessDescription")] public string AccessDescription { get; set; }
	[JsonProperty("accessLevel")] public int AccessLevel { get; set; }
	[JsonProperty("documentType")] public string DocumentType { get; set; }
	[JsonProperty("versionLabel")] public string VersionLabel { get; set; }
	[JsonProperty("sku")] public string Sku { get; set; }
	[JsonProperty("contentUrl")] public string ContentUrl { get; set; }
	[JsonProperty("type")] public string Type { get; set; }
	/// <summary>
	/// Keywords is null when the key is absent, not an empty array.
	/// </summary>
	[JsonProperty("keywords")] public string[] Keywords { get; set; }
	[JsonProperty("order")] public int Order { get; set; }
}


public class AttachmentResponse
{
	[JsonProperty("attachment")]
	public Attachment? Attachment { get; set; }
}


#region Table: public.project

public class Project : TenantBase
{
	[JsonProperty("id")] public string? Id { get; set; }
	[JsonProperty("name")] public string Name { get; set; }
	[JsonProperty("description")] public string? Description { get; set; }
	[JsonProperty("location")] public string? Location { get; set; }
	[JsonProperty("jurisdiction")] public string? Jurisdiction { get; set; }
	/// <summary>
	/// CodeSet is null when the key is absent, so check it before enumerating the titles.
	/// </summary>
	[JsonProperty("codeSet")] public IDictionary<string, Title>? CodeSet { get; set; }
	/// <summary>
	/// This property holds the JSON "type" value as text and does not convert it to the ProjectType
	/// enum declared above.
	/// </summary>
	[JsonProperty("type")] public string? ProjectType { get; set; }
	[JsonProperty("sourceId")] public string? SourceId { get; set; }
	[JsonProperty("source")] public string? Source { get; set; }
}
#endregion
