/*
 * Request body that creates an attachment linking a project id to a file id.
 */
using Newtonsoft.Json;

namespace MiteRix.Core.Domain;

public class CreateAttachmentRequest
{
    [JsonProperty("projectId")]
    public string? ProjectId { get; set; }

    [JsonProperty("fileId")]
    public string? FileId { get; set; }
}
