/*
 * Logs the press, sends a ribbon telemetry event, then opens the configured aiNavigatorURL through
 * the shell. A missing or empty setting opens nothing yet still returns Succeeded.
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
internal class ShowAiCommand : HostExternalCommand
{
    protected override Result ExecuteCore(ExternalCommandData commandData, ref string message, Autodesk.Revit.DB.ElementSet elements)
    {
        try
        {
            Logger.LogInformation("ShowAiCommand Pressed");
            ObservabilityTelemetry.TrackRibbonCommand(
                AppHostProvider.GetService<IObservabilityService>(),
                "ai_navigator_command",
                State.VersionInfo);

            //Starting the AI Navigator
            var config = AppHostProvider.GetService<IConfiguration>();
            // GetValue yields null when the key is absent, which the next check treats the same as
            // an empty value.
            string? aiNavigatorURL = config.GetValue<string>("aiNavigatorURL");

            if (aiNavigatorURL != null && aiNavigatorURL != string.Empty)
            {
                // UseShellExecute lets the operating system open a URL with its default handler;
                // without it the string is taken as an executable path.
                var startInfo = new ProcessStartInfo(aiNavigatorURL)
                {
                    UseShellExecute = true
                };
                // Disposing only releases the handle; the opened program keeps running.
                using var process = new Process { StartInfo = startInfo };
                process.Start();
            }
            return Result.Succeeded;
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Command failed");
            MessageBox.Show(ex.Message);
            return Result.Failed;
        }
    }
}
