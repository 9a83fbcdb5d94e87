/*
 * Tracks a consultation ribbon event and opens consultationURL from configuration through the
 * shell; an unset or empty value leaves nothing opened but the command still succeeds.
 */
using Autodesk.Revit.UI;
using Autodesk.Revit.Attributes;
using System.Windows;

using System.Diagnostics;

using MiteRix.Core.Observability;
using MiteRix.Core.Providers;
using MiteRix.Core.Services.Contracts;

using Microsoft.Extensions.Configuration;

namespace MiteRix.Revit.Commands;

[Transaction(TransactionMode.ReadOnly)]
[Regeneration(RegenerationOption.Manual)]
internal class ShowConsultationCommand : HostExternalCommand
{
    protected override Result ExecuteCore(ExternalCommandData commandData, ref string message, Autodesk.Revit.DB.ElementSet elements)
    {
        try
        {
            Logger.LogInformation("ShowConsultationCommand Pressed");
            // Telemetry is sent before the setting is read, so the press is recorded even if no
            // URL is configured.
            ObservabilityTelemetry.TrackRibbonCommand(
                AppHostProvider.GetService<IObservabilityService>(),
                "consultation_command",
                State.VersionInfo);

            //Starting the Consultation
            var config = AppHostProvider.GetService<IConfiguration>();
            string? consultationURL = config.GetValue<string>("consultationURL");

            if (consultationURL != null && consultationURL != string.Empty)
            {
                // Shell execution hands the URL to the default handler; without it Process.Start
                // expects an executable.
                var startInfo = new ProcessStartInfo(consultationURL)
                {
                    UseShellExecute = true
                };
                var process = new Process { StartInfo = startInfo };
                process.Start();
            }
            return Result.Succeeded;
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Command failed");
            MessageBox.Show(ex.Message);
            // The exception is handled here, so message stays unset and the base class never sees
            // it.
            return Result.Failed;
        }
    }
}
