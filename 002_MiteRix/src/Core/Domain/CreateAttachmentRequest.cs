using Newtonsoft.Json;

namespace MiteRix.Core.Domain
{
    public class CreateAttachmentRequest
    {
        [JsonProperty("projectId", Required = Required.Default)]
        public string ProjectId { get; set; }
        
        [JsonProperty("fileId", Required = Required.Default)]
        public string FileId { get; set; }
    }

    public class CreateAttachmentCommitRequest
    {
        [JsonProperty("attachmentId", Required = Required.Default)]
        public string AttachmentId { get; set; }
        
        [JsonProperty("content", Required = Required.Default)]
        public string Content { get; set; }
    }

    /// <summary>
    /// Both fields are optional; a null Status is still written, since no null-value handling is
    /// set here.
    /// </summary>
    public class UpdateAttachmentCommitRequest
    {
        [JsonProperty("content", Required = Required.Default)]
        public string Content { get; set; }
        
        [JsonProperty("status", Required = Required.Default)]
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public AttachmentCommitStatus? Status { get; set; }
    }
}
