/*
 * Records a plan review telemetry event, then opens planReviewURL from configuration with the
 * shell's default handler when it is non-empty; otherwise nothing opens and Succeeded is returned.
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
internal class ShowPlanReviewCommand : HostExternalCommand
{
    protected override Result ExecuteCore(ExternalCommandData commandData, ref string message, Autodesk.Revit.DB.ElementSet elements)
    {
        try
        {
            Logger.LogInformation("ShowPlanReviewCommand Pressed");
            ObservabilityTelemetry.TrackRibbonCommand(
                AppHostProvider.GetService<IObservabilityService>(),
                "plan_review_command",
                State.VersionInfo);

            //Starting the Plan Review Tool
            var config = AppHostProvider.GetService<IConfiguration>();
            // An absent key yields null, handled the same as an empty string below.
            string? planReviewURL = config.GetValue<string>("planReviewURL");

            if (planReviewURL != null && planReviewURL != string.Empty)
            {
                // UseShellExecute makes the operating system resolve the URL to its default
                // application.
                var startInfo = new ProcessStartInfo(planReviewURL)
                {
                    UseShellExecute = true
                };
                var process = new Process { StartInfo = startInfo };
                // Start returns once the launch is handed off; the command does not wait for the
                // page.
                process.Start();
            }
            return Result.Succeeded;
        }
        catch (Exception ex)
        {
            // Logged with the exception before the message box blocks until dismissed.
            Logger.LogError(ex, "Command failed");
            MessageBox.Show(ex.Message);
            return Result.Failed;
        }
    }
}
