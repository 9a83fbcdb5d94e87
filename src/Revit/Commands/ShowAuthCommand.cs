/*
 * Toggles sign-in from the ribbon. An authorized user, or one marked NEEDS_REFRESH, is logged out:
 * telemetry first, then the user state, telemetry context, tools panel flag, spawned processes and
 * ribbon buttons. Any other state starts the external login window instead.
 */
using Autodesk.Revit.UI;
using Autodesk.Revit.Attributes;
using System.Windows;
using MiteRix.Core.Observability;
using MiteRix.Core.Observability.Contracts;
using MiteRix.Core.Providers;
using MiteRix.Core.Shared.Domain;
using MiteRix.Core.Services.Contracts;
using MiteRix.UIComponents.Controls.ToolsPanel;

namespace MiteRix.Revit.Commands;

[Transaction(TransactionMode.ReadOnly)]
[Regeneration(RegenerationOption.Manual)]
internal class ShowAuthCommand : HostExternalCommand
{
    protected override Result ExecuteCore(ExternalCommandData commandData, ref string message, Autodesk.Revit.DB.ElementSet elements)
    {
        Logger.LogInformation("ShowAuthCommand Pressed");
        try
        {
            var stateService = AppHostProvider.GetService<IStateService>();
            var toolsPanelViewModel = AppHostProvider.GetService<ToolsPanelViewModel>();
            var observabilityService = AppHostProvider.GetService<IObservabilityService>();
            var observabilityContext = AppHostProvider.GetService<IObservabilityContext>();
            var state = stateService.ActiveUser.AuthState;

            // NEEDS_REFRESH counts as signed in, so pressing the button logs out rather than
            // refreshing.
            if (state == AuthState.AUTHORIZED || state == AuthState.NEEDS_REFRESH)
            {
                Logger.LogInformation("Doing Logout");
                ObservabilityTelemetry.TrackAuthLogout(observabilityService, State.VersionInfo);
                stateService.ActiveUser.LogUserOut();
                // Runs after LogUserOut so the context picks up the signed-out user; skipped when
                // no context service is returned.
                observabilityContext?.RefreshFromActiveUser(stateService.ActiveUser);
                toolsPanelViewModel.IsAuthenticated = false;

                // Closes the external windows and disables the ribbon buttons tied to a signed-in
                // session.
                State.ShutDownProcesses();
                State.SetButtons(false);
            }
            else
            {
                Logger.LogInformation("Doing LogIn");
                ObservabilityTelemetry.TrackAuthStarted(observabilityService, State.VersionInfo);
                // Only starts the login process; AuthState is not changed here.
                State.LaunchProcess(ref State.LoginWindowProcess, "LOGIN");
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
