/*
 * Fetches the installer manifest over HTTP and deserializes its JSON body into an AppManifest.
 */
using System.Net.Http;
using MiteRix.Core.Domain;
using MiteRix.Core.Services.Contracts;
using Newtonsoft.Json;
using Microsoft.Extensions.Logging;

namespace MiteRix.Core.Services;

public class UpdateAPIClient : IUpdateAPIClient
{

    private HttpClient _publicClient;
    private readonly ILogger _logger;

    public UpdateAPIClient(HttpClient httpClient, ILogger<UpdateAPIClient> logger)
    {
        _publicClient = httpClient;
        _logger = logger;
    }

    public async Task<AppManifest> GetInstallerManifest()
    {
        _logger.LogInformation("Fecthing manifest");

        // An empty relative URI resolves to the HttpClient's BaseAddress, so the injected client
        // must have one set. EnsureSuccessStatusCode throws on any non-2xx status.
        HttpResponseMessage response = await _publicClient.GetAsync("");
        response.EnsureSuccessStatusCode();

        // Yields null for an empty body or a JSON null, which UpdateService treats as no update.
        var manifest = JsonConvert.DeserializeObject<AppManifest>(await response.Content.ReadAsStringAsync());
        _logger.LogInformation("Recieved " + JsonConvert.SerializeObject(manifest));
        return manifest;
    }

}
