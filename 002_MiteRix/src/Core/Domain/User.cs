using Newtonsoft.Json;
using MiteRix.Core;

namespace MiteRix.Core.Domain
{
    /// <summary>
    /// Every field is optional on read; a missing expiresAt leaves ExpiresAt at 0.
    /// </summary>
    public class User
    {
        [JsonProperty("id", Required = Required.Default)]
        public string Id { get; set; }
        
        [JsonProperty("token", Required = Required.Default)]
        public string Token { get; set; }
        
        [JsonProperty("sessionId", Required = Required.Default)]
        public string SessionId { get; set; }
        
        [JsonProperty("sytarexUserId", Required = Required.Default)]
        public string SytarexUserId { get; set; }
        
        [JsonProperty("expiresAt", Required = Required.Default)]
        public long ExpiresAt { get; set; }
    }
}
