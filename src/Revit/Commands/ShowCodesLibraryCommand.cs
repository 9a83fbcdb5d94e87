/*
 * Sends a codes library telemetry event and opens the configured codesLibraryUrl in the default
 * handler via the shell; with no value set it does nothing and still succeeds.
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
internal class ShowCodesLibraryCommand : HostExternalCommand
{
    protected override Result ExecuteCore(ExternalCommandData commandData, ref string message, Autodesk.Revit.DB.ElementSet elements)
    {
        // Logged outside the try, so a failure here reaches the base class handler rather than the
        // message box.
        Logger.LogInformation("ShowCodesLibraryCommand Pressed");

        try
        {
            ObservabilityTelemetry.TrackRibbonCommand(
                AppHostProvider.GetService<IObservabilityService>(),
                "codes_library_command",
                State.VersionInfo);

            //Starting the Codes Library
            var config = AppHostProvider.GetService<IConfiguration>();
            string? codesLibraryUrl = config.GetValue<string>("codesLibraryUrl");

            // Null covers an absent key; an empty string is skipped the same way.
            if (codesLibraryUrl != null && codesLibraryUrl != string.Empty)
            {
                // Shell execution is needed to open a URL rather than an executable.
                var startInfo = new ProcessStartInfo(codesLibraryUrl)
                {
                    UseShellExecute = true
                };
                // The started program runs independently of this Process object.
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
