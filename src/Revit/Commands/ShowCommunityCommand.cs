/*
 * Records a community telemetry event, reads communityURL from configuration and, if it holds
 * text, hands it to the shell so the default application opens it. Errors are logged, shown in a
 * message box and returned as Failed.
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
internal class ShowCommunityCommand : HostExternalCommand
{
    protected override Result ExecuteCore(ExternalCommandData commandData, ref string message, Autodesk.Revit.DB.ElementSet elements)
    {
        try
        {
            Logger.LogInformation("ShowCommunityCommand Pressed");
            ObservabilityTelemetry.TrackRibbonCommand(
                AppHostProvider.GetService<IObservabilityService>(),
                "community_command",
                State.VersionInfo);

            //Starting the Community
            var config = AppHostProvider.GetService<IConfiguration>();
            // Null when the key is absent; the check below also rejects an empty value.
            string? communityURL = config.GetValue<string>("communityURL");

            if (communityURL != null && communityURL != string.Empty)
            {
                // With UseShellExecute a URL opens in the default handler instead of being run as
                // a program path.
                var startInfo = new ProcessStartInfo(communityURL)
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
            return Result.Failed;
        }
    }
}
