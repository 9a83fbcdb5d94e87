/*
 * Defines attachment and code element records along with a polymorphic content payload. When
 * Json.NET reads a CodeElement, its content object goes through CodeElementContentConverter. The
 * converter reads the object's "type" string, creates the matching concrete content class and
 * fills it from the same JSON. Writing skips the converter, so content is serialized from its
 * runtime type's own properties. Enums do not share one wire form: some are written as names
 * through StringEnumConverter, and others keep the default numeric form.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using MiteRix.Core.Shared.Domain;

namespace MiteRix.Core.Domain;

#region Table: public.attachment_commit

public class Attachment : TenantBase
{
	[JsonProperty("id")] public string? Id { get; set; }
	[JsonProperty("projectId")] public string? ProjectId { get; set; }
	[JsonProperty("fileId")] public string? FileId { get; set; }
}


#endregion



#region Table: public.particle

public class CodeElement : TenantBase
{
	[JsonProperty("id")] public string? Id { get; set; }
	[JsonProperty("attachmentId")] public string? AttachmentId { get; set; }
	[JsonProperty("content")] public CodeElementContent? Content { get; set; }
	/// <summary>
	/// Unlike Content.Type, this property has no string converter, so the enum travels as its
	/// number while the nested type travels as a name.
	/// </summary>
	[JsonProperty("contentType")] public CodeElementContentType ContentType { get; set; } // JSON number

	[JsonProperty("status")]
	[JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
	public AttachmentCommitStatus Status { get; set; }

	/// <summary>
	/// This property has no converter attribute, so Json.NET reads and writes it as a number unless
	/// the enum type itself carries a converter.
	/// </summary>
	[JsonProperty("discipline")]
	public CodeDiscipline Discipline { get; set; }

	[JsonProperty("title")] public string? Title { get; set; }
}

// Content Types
[JsonConverter(typeof(CodeElementContentConverter))]
public abstract class CodeElementContent
{
	/// <summary>
	/// The converter picks the subclass from this value before the property is filled. Populate
	/// then parses the same string into the enum through StringEnumConverter.
	/// </summary>
	[JsonProperty("type")]
	[JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
	public CodeElementContentType Type { get; set; }

	/// <summary>
	/// The values are typed object, so Json.NET fills nested objects and arrays as JObject and
	/// JArray and plain values as primitives.
	/// </summary>
	[JsonProperty("metadata")]
	public Dictionary<string, object>? Metadata { get; set; }
}
public class TextSnippetContent : CodeElementContent
{
	[JsonProperty("text")]
	public string Text { get; set; }

	[JsonProperty("source")]
	public string Source { get; set; }

	[JsonProperty("title")]
	public string Title { get; set; }
}

public class GeometryContent : CodeElementContent
{
	[JsonProperty("geometryData")]
	public object GeometryData { get; set; }

	[JsonProperty("format")]
	public string Format { get; set; }

	[JsonProperty("units")]
	public string Units { get; set; }
	[JsonProperty("boundingBox")]
	public BoundingBox BoundingBox { get; set; }
}

/// <summary>
/// The box is two corner points, and this class enforces no ordering between Min and Max.
/// </summary>
public class BoundingBox
{
	[JsonProperty("min")]
	public Point3D Min { get; set; }

	[JsonProperty("max")]
	public Point3D Max { get; set; }
}

public class Point3D
{
	[JsonProperty("x")]
	public double X { get; set; }

	[JsonProperty("y")]
	public double Y { get; set; }

	[JsonProperty("z")]
	public double Z { get; set; }
}

public class BuildingScheduleContent : CodeElementContent
{
	[JsonProperty("scheduleData")]
	public object ScheduleData { get; set; }

	[JsonProperty("format")]
	public string Format { get; set; }

	[JsonProperty("scheduleType")]
	public string ScheduleType { get; set; }
}

public class RegulationTextContent : CodeElementContent
{
	[JsonProperty("text")]
	public string Text { get; set; }

	[JsonProperty("regulationCode")]
	public string RegulationCode { get; set; }  // e.g., "NFPA 13", "IBC 2021", "ADA"

	[JsonProperty("section")]
	public string Section { get; set; }  // e.g., "903.3.1.1"

	[JsonProperty("subsection")]
	public string? Subsection { get; set; }

	[JsonProperty("jurisdiction")]
	public string? Jurisdiction { get; set; }  // e.g., "California", "NYC"

	[JsonProperty("effectiveDate")]
	public string? EffectiveDate { get; set; }

	[JsonProperty("source")]
	public string Source { get; set; }
}

public class CodeSearchResultContent : CodeElementContent
{
	[JsonProperty("title")]
	public Title Title { get; set; }  // Reference to the Title that was matched

	[JsonProperty("content")]
	public string Content { get; set; }

	[JsonProperty("highlightedContent")]
	public string? HighlightedContent { get; set; }

	[JsonProperty("sectionId")]
	public string? SectionId { get; set; }  // Specific section that matched within the code document

	[JsonProperty("link")]
	public string? Link { get; set; }

	[JsonProperty("searchQuery")]
	public string SearchQuery { get; set; }

	[JsonProperty("relevanceScore")]
	public double? RelevanceScore { get; set; }
}

public class CustomContent : CodeElementContent
{
	[JsonProperty("data")]
	public object Data { get; set; }

	[JsonProperty("format")]
	public string Format { get; set; }

	[JsonProperty("description")]
	public string Description { get; set; }
}

public class CodeElementContentConverter : JsonConverter
{
	public override bool CanConvert(Type objectType) =>
		typeof(CodeElementContent).IsAssignableFrom(objectType);

	/// <summary>
	/// With CanWrite false, Json.NET never calls WriteJson and serializes content with the default
	/// contract for its runtime type.
	/// </summary>
	public override bool CanWrite => false;

	public override object ReadJson(JsonReader reader, Type objectType, object? existingValue, JsonSerializer serializer)
	{
		// Load the JSON object into a JToken for inspection
		var jObject = JObject.Load(reader);

		// Read the "type" property from the JSON
		var typeToken = jObject["type"];
		// A content object without a "type" key cannot be mapped to a subclass, so reading stops
		// with an exception instead of guessing.
		if (typeToken == null)
		{
			throw new JsonSerializationException("Missing type property for AttachmentCommitContent");
		}

		// For a JSON string token, ToString gives the bare text without quotes, so "GEOMETRY"
		// matches its case label; matching is exact and case-sensitive.
		string typeString = typeToken.ToString();

		// Map the type to the corresponding concrete class
		CodeElementContent content = typeString switch
		{
			"CODE_SEARCH_RESULT" => new CodeSearchResultContent(),
			"TEXT_SNIPPET" => new TextSnippetContent(),
			"GEOMETRY" => new GeometryContent(),
			"BUILDING_SCHEDULE" => new BuildingScheduleContent(),
			"REGULATION_TEXT" => new RegulationTextContent(),
			"CUSTOM" => new CustomContent(),
			_ => throw new JsonSerializationException($"Unknown AttachmentCommitContentType: {typeString}")
		};

		// Populate the properties of the instance using the existing data
		serializer.Populate(jObject.CreateReader(), content);

		// Populate fills the instance that was already created and does not deserialize the type
		// again, so the converter is not re-entered. For {"type":"GEOMETRY","format":"obj"}, the
		// result is a GeometryContent with Format "obj".
		return content;
	}

	public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer)
	{
		// Serialize the value normally - no special handling needed when writing
		serializer.Serialize(writer, value);
	}
}
#endregion
