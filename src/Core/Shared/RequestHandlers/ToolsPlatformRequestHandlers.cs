/*
 * Two HTTP message handlers sit in front of Tools Platform calls. ToolsPlatformRequestHandler
 * replaces any Authorization header with a bearer token taken from the active user in
 * IStateService, then forwards the request. It records failures through the optional observability
 * service and turns a 401 or 403 into NeedsAuthException. ToolsPlatformAuthRequestHandler adds no
 * credentials: it only logs with redacted URLs and throws on a non-success status. On success,
 * both return the response to the caller.
 */
using MiteRix.Core.Logging;
using MiteRix.Core.Services.Contracts;
using MiteRix.Core.Shared.Exceptions;
using MiteRix.Core.Shared.Services.Contracts;

using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

using System.Net;
using System.Threading;

namespace MiteRix.Core.Shared.RequestHandlers
{

	public class ToolsPlatformRequestHandler : DelegatingHandler
	{
		private readonly ILogger<ToolsPlatformRequestHandler> _logger;
		private readonly IToolsPlatformAuthAPIClient _authClient;
		private readonly IStateService _stateService;
		private readonly IObservabilityService _observabilityService;

		public ToolsPlatformRequestHandler(
			ILogger<ToolsPlatformRequestHandler> logger,
			IStateService stateService,
			IToolsPlatformAuthAPIClient authClient,
			IObservabilityService observabilityService = null)
		{
			_stateService = stateService;
			_authClient = authClient;
			_logger = logger;
			_observabilityService = observabilityService;
		}
		protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
		{
			_logger.LogInformation("Sending request to Tools Platform API {Method} {Uri}", request.Method, request.RequestUri);
			try
			{
				//centrally add bearer token
				if (request.Headers.Contains(@"Authorization"))
				{
					// Removing the existing header first means the request carries only the state
					// token, whatever the caller set.
					request.Headers.Remove(@"Authorization");
				}

				// The token is read on every send, so a token replaced in state after sign-in or
				// refresh is used without rebuilding the client.
				request.Headers.Add("Authorization", $"Bearer {_stateService.ActiveUser.Token}");

				HttpResponseMessage response = await base.SendAsync(request, cancellationToken);
			
				// Track non-success status codes as events
				if (!response.IsSuccessStatusCode)
				{
					// An error status is recorded with its numeric code before the throw. A 500,
					// for example, yields this event and then a second one from the catch block
					// carrying the exception message.
					TrackApiFailure(request, (int)response.StatusCode);
					// The response is released before EnsureSuccessStatusCode throws below.
					response.Dispose();
				}
				
				// On a non-success code this throws HttpRequestException. Its message includes the
				// numeric status, which the catch block inspects.
				response.EnsureSuccessStatusCode();

				_logger.LogInformation("Completed request to Tools Platform API {StatusCode}", response.StatusCode);
				return response;

			}
			catch (Exception ex)
			{
				_logger.LogError(ex, @"Error sending request to Tools Platform API {Uri}", request.RequestUri);
				if (ex is HttpRequestException httpEx)
				{
					// Auth failures are recognised by the status digits in the exception text,
					// e.g. "Response status code does not indicate success: 401 (Unauthorized).".
					// This branch throws before the second TrackApiFailure, so a 401 leaves only
					// the status-code event.
					if (httpEx.Message.Contains("401") || httpEx.Message.Contains("403"))
					{
						throw new NeedsAuthException(@"User Needs to Login Again", httpEx);
					}
				}
				
				// Track exceptions as events
				TrackApiFailure(request, null, ex.Message);
				// A bare throw keeps the original stack trace for callers.
				throw;
			}
		}
		
		/// <summary>
		/// Builds the event payload: method and URI always, statusCode only when given, and error
		/// only when non-empty. Nothing is sent when no observability service was injected.
		/// </summary>
		private void TrackApiFailure(HttpRequestMessage request, int? statusCode, string? error = null)
		{
			var properties = new Dictionary<string, object>
			{
				{ "method", request.Method.ToString() },
				{ "uri", request.RequestUri?.ToString() }
			};
			
			if (statusCode.HasValue)
			{
				properties["statusCode"] = statusCode.Value;
			}
			
			if (!string.IsNullOrEmpty(error))
			{
				properties["error"] = error;
			}
			
			_observabilityService?.TrackEvent("api_request_failed", properties);
		}
	}

	public class ToolsPlatformAuthRequestHandler : DelegatingHandler
	{
		private readonly ILogger<ToolsPlatformAuthRequestHandler> _logger;

		public ToolsPlatformAuthRequestHandler(ILogger<ToolsPlatformAuthRequestHandler> logger, IConfiguration configuration)
		{
			_logger = logger;
		}

		protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
		{
			// URLs are logged only through RedactUrlForLog, because the auth client's token and
			// refresh paths put the code and session ID in the query string.
			_logger.LogInformation($"Sending request to Tools Platform Auth API {request.Method} {LoggingRedaction.RedactUrlForLog(request.RequestUri?.ToString() ?? string.Empty)} ");
			try
			{
				HttpResponseMessage response = await base.SendAsync(request, cancellationToken);
				if (!response.IsSuccessStatusCode)
					response.Dispose();
				// Unlike the API handler, nothing is tracked or translated here, so a 401 or 403
				// surfaces as a plain HttpRequestException.
				response.EnsureSuccessStatusCode();
				_logger.LogInformation($"Completed request to Tools Platform Auth  API {response.StatusCode}");
				return response;
			}
			catch (Exception ex)
			{
				_logger.LogError(ex, $"Error sending request to Tools Platform Auth  API {LoggingRedaction.RedactUrlForLog(request.RequestUri?.ToString() ?? string.Empty)}");
				throw;
			}
		}
	}
}
