/*
 * Sends a batch of tracks as one JSON POST to "/tracks", a path resolved against the injected
 * HttpClient's base address. The count is logged before the request, and a confirmation only after
 * a success status.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using MiteRix.Core.Domain;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using MiteRix.Core.Shared.Services.Contracts;
using Newtonsoft.Json;
using static System.Net.Mime.MediaTypeNames;
using System;

namespace MiteRix.Core.Shared.Services
{

	public class ToolsPlatformEngagementAPIClient : IToolsPlatformEngagementAPIClient
	{
		private HttpClient _toolsClient;
		private readonly ILogger _logger;

		public ToolsPlatformEngagementAPIClient(
			HttpClient client,
			ILogger<ToolsPlatformProjectsAPIClient> logger, 
			IConfiguration configuration
		)
		{
			_toolsClient = client;
			_logger = logger;
		}

		public async Task SendTrackAsync(IList<Track> tracks)
		{
			// A null list throws here, before any request is made.
			_logger.LogInformation($"Creating {tracks.Count} Tracks");
			var request = new CreateTracksRequest
            {
				Tracks = tracks
            };
			// The list is wrapped in a CreateTracksRequest, serialized with Newtonsoft's default
			// settings and sent as UTF-8 application/json.
			var content = new StringContent(JsonConvert.SerializeObject(request), Encoding.UTF8, "application/json");
			var response = await _toolsClient.PostAsync("/tracks", content);
			// A non-success status throws HttpRequestException, so "Sent tracks" is logged only
			// for successful responses.
			response.EnsureSuccessStatusCode();
			_logger.LogInformation("Sent tracks");

		}
	}
}
