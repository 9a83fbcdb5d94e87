/*
 * Ribbon command that records its telemetry event and opens the configured supportURL through the
 * shell, with no auth check. A missing or empty URL is skipped with nothing shown, and the command
 * still returns Succeeded. Exceptions are logged, shown in a message box and returned as Failed.
 */
using System.Diagnostics;
using System.Windows;
using Autodesk.Revit.UI;
using MiteRix.Core.Observability;
using MiteRix.Core.Providers;
using MiteRix.Core.Services.Contracts;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;

namespace MiteRix.Revit.Commands
{
    [Transaction(TransactionMode.Manual), Regeneration(RegenerationOption.Manual)]
    class ShowSupportCommand : HostExternalCommand
    {
        protected override Result ExecuteCore(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            try
            {
                Logger.LogInformation("ShowSupportCommand Pressed");

                ObservabilityTelemetry.TrackRibbonCommand(AppHostProvider.GetService<IObservabilityService>(), TelemetryEvents.SupportCommand, State.VersionInfo);

                var configuration = AppHostProvider.GetService<IConfiguration>();

                var supportURL = configuration.GetValue<string>("supportURL");
                // Both null and empty count as not configured, and in that case the command does
                // nothing the user can see.
                if (supportURL != null && supportURL != string.Empty)
                {
                    var startInfo = new ProcessStartInfo(supportURL)
                    {
                        UseShellExecute = true
                    };
                    // The using declaration disposes the Process at the end of scope, which
                    // releases its handle without closing the browser that was launched.
                    using var process = new Process
                    {
                        StartInfo = startInfo
                    };
                    process.Start();
                }

                return Result.Succeeded;
            }
            catch (Exception exception)
            {
                Logger.LogError(exception, "Command failed");
                MessageBox.Show(exception.Message);
                return Result.Failed;
            }
        }
    }
}
