/*
 * Request body that commits content to an attachment, identified by its attachment id.
 */
using Newtonsoft.Json;

namespace MiteRix.Core.Domain;

public class CreateAttachmentCommitRequest
{
    [JsonProperty("attachmentId")]
    public string? AttachmentId { get; set; }

    [JsonProperty("content")]
    public string? Content { get; set; }
}
