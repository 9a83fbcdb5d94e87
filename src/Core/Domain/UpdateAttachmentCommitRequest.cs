/*
 * JSON body for updating an attachment commit; the optional status enum is written by name rather
 * than as a number.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace MiteRix.Core.Domain;

public class UpdateAttachmentCommitRequest
{
    [JsonProperty("content")]
    public string? Content { get; set; }

    [JsonProperty("status")]
    [JsonConverter(typeof(StringEnumConverter))]
    public AttachmentCommitStatus? Status { get; set; }
}
