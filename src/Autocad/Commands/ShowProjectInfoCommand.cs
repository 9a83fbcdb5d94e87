#if ZWCAD_2025
using Teigha.Colors;
using Teigha.Runtime;
using ZwSoft.ZwCAD.ApplicationServices;
using CommandFlags = Teigha.Runtime.CommandFlags;
using DocumentCollection = ZwSoft.ZwCAD.ApplicationServices.DocumentCollection;
using EditorUserInteraction = ZwSoft.ZwCAD.EditorInput.EditorUserInteraction;
#else
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Runtime;
using MiteRix.UIComponents.Views.About;
using CommandFlags=Autodesk.AutoCAD.Runtime.CommandFlags;
using EditorUserInteraction = Autodesk.AutoCAD.EditorInput.EditorUserInteraction;
using MiteRix.Core.Logging;
using MiteRix.Core.Providers;
using MiteRix.Core.Shared.Domain;
using MiteRix.Core.Domain;
using MiteRix.Core.Observability;
using MiteRix.Core.Services.Contracts;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System;
using System.Diagnostics;


#endif

namespace MiteRix.Autocad.Commands
{
    /// <summary>
    /// Command that opens the projects page of the tools dashboard in the default browser
    /// </summary>
    public class ShowProjectInfoCommand : HostCommandBase
    {
       
        [CommandMethod("MITERIX_PROJECTINFO")]
        public void Execute()
        {
            BeginHostLogging();

            try
            {
                Logger.LogInformation("ShowProjectInfoCommand executed");
                ObservabilityTelemetry.TrackRibbonCommand(AppHostProvider.GetService<IObservabilityService>(), TelemetryEvents.ProjectInfoCommand, State.VersionInfo);

                var stateService = AppHostProvider.GetService<IStateService>();
                if (stateService?.ActiveUser?.AuthState != AuthState.AUTHORIZED)
                {
                    Application.DocumentManager.MdiActiveDocument?.Editor.WriteMessage(
                        "\nYou are not currently logged in. Please login and try again.\n");
                    return;
                }

                var config = AppHostProvider.GetService<IConfiguration>();
                var dashboardUrl = config?.GetValue<string>("toolsDashboardURL");


                if (string.IsNullOrEmpty(dashboardUrl))
                {
                    Logger.LogError("Dashboard URL not configured");
                    Application.DocumentManager.MdiActiveDocument?.Editor.WriteMessage(
                        "\nConfiguration error: Dashboard URL not found.\n");
                    return;
                }

                // Build the URL to the tools dashboard projects page
                var projectsUrl = $"{dashboardUrl.TrimEnd('/')}/projects";

                Logger.LogInformation("Launching My Projects browser: {ProjectsUrl}", projectsUrl);

                // Open the URL in the default browser
                Process.Start(new ProcessStartInfo(projectsUrl) { UseShellExecute = true });

                Application.DocumentManager.MdiActiveDocument?.Editor.WriteMessage(
                    "\nMy Projects opened in browser.\n");
            }
            catch (System.Exception ex)
            {
                Logger.LogError(ex, "Error in ShowProjectInfoCommand");
                Application.DocumentManager.MdiActiveDocument?.Editor.WriteMessage(
                    $"\nError: {ex.Message}\n");
            }
        }
    }
}
