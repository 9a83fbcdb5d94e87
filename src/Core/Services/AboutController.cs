/*
 * Backs the About view. The constructor reads the version and link values from configuration once,
 * the GoTo methods open them through the shell, and the read-only properties expose them for
 * binding. UpdateAvailable asks the update service again on every read.
 */
using System;
using MiteRix.UIComponents.Controllers.Contracts;
using MiteRix.Core.Services.Contracts;
using Microsoft.Extensions.Configuration;
using System.Threading.Tasks;
using System.Diagnostics;

namespace MiteRix.Core.Services
{
    public class AboutController : IAboutController
    {
        private readonly string _version;
        private readonly string _privacyUrl;
        private readonly string _contactEmail;
        private readonly string _baseUrl;
        private readonly string _updateUrl;
        private readonly string _supportUrl;
        private IUpdateService _updateService;
        private IStateService _stateService;

        public AboutController(IConfiguration configuration,
            IUpdateService updateService,
            IStateService stateService)
        {
            _version = configuration.GetValue<string>(MiteRix.Core.Constants.ConfigValueNames.Version);
            _privacyUrl = configuration.GetValue<string>(MiteRix.Core.Constants.ConfigValueNames.PrivacyURL);
            // Read from the ContactURL key but used as a mail address: GoToContact prefixes it
            // with "mailto:", so a bare address becomes a mail link.
            _contactEmail = configuration.GetValue<string>(MiteRix.Core.Constants.ConfigValueNames.ContactURL);
            _baseUrl = configuration.GetValue<string>(MiteRix.Core.Constants.ConfigValueNames.BaseURL);
            _updateUrl = configuration.GetValue<string>(MiteRix.Core.Constants.ConfigValueNames.DownloadURL);
            _supportUrl = configuration.GetValue<string>(MiteRix.Core.Constants.ConfigValueNames.SupportURL);
            _updateService = updateService;
            _stateService = stateService;
        }

        public void Finish()
        {
        }

        public void GoToBase()
        {
            // UseShellExecute must be true for a URL to open in the default handler. On .NET Core
            // it defaults to false, and starting a URL that way fails.
            Process.Start(new ProcessStartInfo(_baseUrl) { UseShellExecute = true });
        }

        public void GoToContact()
        {
            Process.Start(new ProcessStartInfo($"mailto:{_contactEmail}") { UseShellExecute = true });
        }

        public void GoToPrivacy()
        {
            Process.Start(new ProcessStartInfo(_privacyUrl) { UseShellExecute = true });
        }

        public void GoToUpdate()
        {
            Process.Start(new ProcessStartInfo(_updateUrl) { UseShellExecute = true });
        }

        #region Binding Properties

        /// <summary>
        /// Each read calls IsNewerAvailable again, which starts a new manifest fetch rather than
        /// reusing an earlier result.
        /// </summary>
        public Task<bool> UpdateAvailable => _updateService.IsNewerAvailable();

        public string PrivacyUrl => _privacyUrl;

        public string ContactUrl => _contactEmail;

        public string BaseUrl => _baseUrl;

        public string CurrentVersion => _version;
        public string SupportUrl => _supportUrl;
        #endregion

    }
}
