/*
 * Ribbon command that records its telemetry event, requires an authorized user, then opens the
 * projects page of the configured dashboard in the default browser. It gets each dependency from
 * AppHostProvider: IObservabilityService for the event, IStateService for the auth check and
 * IConfiguration for toolsDashboardURL. Any exception is logged, shown in a message box and
 * returned as Result.Failed.
 */
using System.Diagnostics;
using System.Windows;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using MiteRix.Core.Observability;
using MiteRix.Core.Providers;
using MiteRix.Core.Services.Contracts;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

namespace MiteRix.Revit.Commands
{
    [Transaction(TransactionMode.Manual), Regeneration(RegenerationOption.Manual)]
    class ShowProjectInfoCommand : HostExternalCommand
    {
        protected override Result ExecuteCore(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            try
            {
                Logger.LogInformation("ShowProjectInfoCommand Pressed");
                // Telemetry is sent before the auth check, so presses by users who are not logged
                // in are still counted.
                ObservabilityTelemetry.TrackRibbonCommand(AppHostProvider.GetService<IObservabilityService>(), TelemetryEvents.ProjectInfoCommand, State.VersionInfo);

                var stateService = AppHostProvider.GetService<IStateService>();
                // Null-conditional access means a missing state service or active user also fails
                // this check and cancels the command.
                if (stateService?.ActiveUser?.AuthState != Core.Shared.Domain.AuthState.AUTHORIZED)
                {
                    MessageBox.Show("You are not currently logged in. Please login and try again.", "Unauthorized");
                    return Result.Cancelled;
                }

                var configuration = AppHostProvider.GetService<IConfiguration>();
                var toolsDashboardUrl = configuration.GetValue<string>("toolsDashboardURL");
                // A missing or empty URL returns Failed, unlike the support command, which quietly
                // succeeds in that case.
                if (string.IsNullOrEmpty(toolsDashboardUrl))
                {
                    Logger.LogError("Dashboard URL not configured");
                    MessageBox.Show("Configuration error: Dashboard URL not found.", "Error");
                    return Result.Failed;
                }

                // Navigate directly to the projects list — not the bare dashboard root
                var projectsUrl = toolsDashboardUrl.TrimEnd('/') + "/projects";
                // Trimming trailing slashes first means a base of "host/" or "host" both give
                // "host/projects", with no doubled slash.
                Logger.LogInformation("Launching My Projects browser: {ProjectsUrl}", projectsUrl);
                // With UseShellExecute the shell opens the URL in the default browser; the
                // returned Process is not kept.
                Process.Start(new ProcessStartInfo(projectsUrl) { UseShellExecute = true });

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
