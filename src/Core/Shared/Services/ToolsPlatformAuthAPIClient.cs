/*
 * Exchanges an authorization code for a token and refreshes a session against the Tools Platform
 * auth endpoints. Both methods append the configured clientId to a relative query path, which is
 * resolved against the injected HttpClient's base address. Each deserializes the body into
 * AuthTokenResponse.
 */
using MiteRix.Core.Logging;
using MiteRix.Core.Shared.Domain;
using MiteRix.Core.Shared.Services.Contracts;

using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

using Newtonsoft.Json;

using System.Threading.Tasks;

namespace MiteRix.Core.Shared.Services
{
	public class ToolsPlatformAuthAPIClient : IToolsPlatformAuthAPIClient
	{
		private HttpClient _toolsClient;
		private readonly ILogger _logger;
		private readonly string _clientId;

		public ToolsPlatformAuthAPIClient(HttpClient client, ILogger<ToolsPlatformAuthAPIClient> logger, IConfiguration configuration)
		{
			// Read once at construction. A missing "clientId" setting gives null, which
			// interpolates as an empty value in every query.
			_clientId =  configuration.GetValue<string>("clientId");
			_toolsClient = client;
			_logger = logger;
		}

		public async Task<AuthTokenResponse> SendCodeForTokenAsync(string code)
		{
			// The code is inserted as given, without URL encoding; code "abc" with clientId "app"
			// gives "token?code=abc&clientId=app".
			var path = $"token?code={code}&clientId={_clientId}";
			_logger.LogDebug("Exchanging authorization code at {Url}", LoggingRedaction.RedactUrlForLog(path));
			// This method does not check the status itself. Whatever body comes back is
			// deserialized, and an empty body yields null.
			var response = await _toolsClient.GetAsync(path);
			var responseBody = await response.Content.ReadAsStringAsync();
			var responseStructured = JsonConvert.DeserializeObject<AuthTokenResponse>(responseBody);
			_logger.LogInformation("Authorization code exchange completed");
			return responseStructured;
		}

		public async Task<AuthTokenResponse> RefreshTokenAsync(string sessionId)
		{
			// The session ID is the SytarexToolsSessionId from an earlier AuthTokenResponse,
			// passed back unencoded.
			var path = $"refresh?clientId={_clientId}&sytarexToolsSessionId={sessionId}";
			_logger.LogDebug("Refreshing session at {Url}", LoggingRedaction.RedactUrlForLog(path));
			var response = await _toolsClient.GetAsync(path);
			var responseBody = await response.Content.ReadAsStringAsync();
			var responseStructured = JsonConvert.DeserializeObject<AuthTokenResponse>(responseBody);
			_logger.LogInformation("Session refresh completed");
			return responseStructured;
		}
	}
}
