/*
 * Decides whether an update exists by comparing the build timestamp from configuration with the
 * remote manifest's timestamp. A null manifest or a missing timestamp on either side counts as no
 * update.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;
using MiteRix.Core.Services.Contracts;
using Newtonsoft.Json;
using Microsoft.Extensions.Logging;
namespace MiteRix.Core.Services;

public class UpdateService : IUpdateService
{
    private ILogger _logger;
    private IUpdateAPIClient _apiClient;
    private readonly string _currentBuildTimestamp;

    public UpdateService(IConfiguration configuration, IUpdateAPIClient apiClient, ILogger<UpdateService> logger)
    {
        _apiClient = apiClient;

        _logger = logger;
        _logger.LogInformation("Creating Update Service");

        // The literal equals ConfigValueNames.TimeStamp; a missing key leaves the timestamp null.
        _currentBuildTimestamp = configuration.GetValue<string>("timeStamp");
    }

    public async Task<bool> IsNewerAvailable()
    {
        // Exceptions from the client, such as a failed status code, are not caught here and reach
        // the caller.
        var remoteManifest = await _apiClient.GetInstallerManifest();
        if (remoteManifest == null)
        {
            _logger.LogWarning("Manifest came back empty - saying no update available");
            return false;
        }
        _logger.LogInformation("Manifest is " + JsonConvert.SerializeObject(remoteManifest));

        if (string.IsNullOrEmpty(remoteManifest.TimeStamp))
        {
            _logger.LogWarning("Manifest does not have a timestamp - saying no update available");
            return false;

        }
        if (string.IsNullOrEmpty(_currentBuildTimestamp))
        {
            _logger.LogInformation("Appconfig does not have a time stamp, can not check for update");
            return false;

        }

        // DateTime.Parse uses the current culture and throws FormatException on text it can't
        // read.
        var configDate = DateTime.Parse(_currentBuildTimestamp);
        var manifestDate = DateTime.Parse(remoteManifest.TimeStamp);

        _logger.LogInformation($"Comparing configDate {configDate} < manifestDate {manifestDate} ?");

        // Only a strictly later manifest time returns true: a manifest one day after the build
        // gives true, and equal times give false.
        if (configDate < manifestDate)
        {
            return true;
        }

        return false;
    }
}
