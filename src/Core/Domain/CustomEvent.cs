/*
 * Declares the wire shapes for user notifications and for a batch request that records tracking
 * events. Notification enums travel as names through StringEnumConverter. A CreateTracksRequest
 * carries any number of Track entries under "tracks".
 */
using Newtonsoft.Json;
using MiteRix.Core.Shared.Domain;

namespace MiteRix.Core.Domain;


#region Custom Event Table: elements

public class Notification
{
	[JsonProperty("id")] public string? Id { get; set; }
	[JsonProperty("userId")] public string? UserId { get; set; }
	[JsonProperty("status")]
	[JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
	public NotificationStatus Status { get; set; }
	[JsonProperty("messageType")]
	[JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
	public NotificationMessageType MessageType { get; set; }
	[JsonProperty("recipient")]
	[JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
	public NotificationPartyType Recipient { get; set; }
	[JsonProperty("sender")]
	[JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
	public NotificationPartyType Sender { get; set; }
	[JsonProperty("body")] public string? Body { get; set; }
	/// <summary>
	/// These dates are nullable, so a missing or null date stays null rather than becoming
	/// DateTime.MinValue.
	/// </summary>
	[JsonProperty("createdDate")] public DateTime? CreatedDate { get; set; }
	[JsonProperty("lastModifiedDate")] public DateTime? LastModifiedDate { get; set; }
}

#endregion

#region Component Tracking

public class CreateTracksRequest
{
	[JsonProperty("tracks")]
	public IList<Track>? Tracks { get; set; }
}

public class Track
{
	[JsonProperty("category")] public string? Category { get; set; }
	/// <summary>
	/// This is a free-form payload: nested JSON objects arrive as JObject and arrays as JArray.
	/// </summary>
	[JsonProperty("data")] public Dictionary<string, object>? Data { get; set; }
	/// <summary>
	/// This field is not nullable: a missing key leaves DateTime.MinValue, and a JSON null fails to
	/// deserialize.
	/// </summary>
	[JsonProperty("timeRecorded")] public DateTime TimeRecorded { get; set; }
	[JsonProperty("source")] public string? Source { get; set; }
	[JsonProperty("message")] public string? Message { get; set; }
	[JsonProperty("distinctId")] public string? DistinctId { get; set; }
	[JsonProperty("uniqueId")] public string? UniqueId { get; set; }
}

#endregion
