/*
 * JSON user record with ids, token and session; the expiry is a long, so it reads as 0 when
 * absent.
 */
using Newtonsoft.Json;

namespace MiteRix.Core.Domain;

public class User
{
    [JsonProperty("id")]
    public string? Id { get; set; }

    [JsonProperty("token")]
    public string? Token { get; set; }

    [JsonProperty("sessionId")]
    public string? SessionId { get; set; }

    [JsonProperty("sytarexUserId")]
    public string? SytarexUserId { get; set; }

    [JsonProperty("expiresAt")]
    public long ExpiresAt { get; set; }
}
