/*
 * Opens the support page named by the "supportURL" configuration key. Execute runs
 * RunHostedCommand, which starts host logging and then calls DoCommand. Any exception is logged
 * and shown in a message box.
 */
using MiteRix.Autocad.Shared.Commands;
using MiteRix.Core.Observability;
using MiteRix.Core.Providers;
using MiteRix.Core.Services.Contracts;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using System;
using System.Diagnostics;
using System.Windows;

namespace MiteRix.Autocad.Commands
{
    public class ShowSupportCommand : BaseCommand
    {
        [Autodesk.AutoCAD.Runtime.CommandMethod("MITERIX_SUPPORT")]
        public void Execute()
        {
            try
            {
                RunHostedCommand();
            }
            catch (Exception ex)
            {
                // Logger is null-checked here but used directly in DoCommand.
                Logger?.LogError(ex, "Command failed");
                MessageBox.Show(ex.Message);
            }
        }
        protected override void DoCommand()
        {
            Logger.LogInformation("ShowSupportCommand Pressed");
            ObservabilityTelemetry.TrackRibbonCommand(AppHostProvider.GetService<IObservabilityService>(), TelemetryEvents.SupportCommand, State.VersionInfo);

            var config = AppHostProvider.GetService<IConfiguration>();
            var url = config.GetValue<string>("supportURL");

            // When the URL is null or empty, nothing is opened and no message is shown.
            if (url != null && url != string.Empty)
            {
                var processStartInfo = new ProcessStartInfo(url);
                // Shell execution lets the operating system open the URL with its default handler
                // instead of treating it as an executable path.
                processStartInfo.UseShellExecute = true;
                var process = new Process();
                process.StartInfo = processStartInfo;
                process.Start();
            }
        }
    }
}
