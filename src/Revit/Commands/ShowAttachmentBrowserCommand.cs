using Autodesk.Revit.UI;
using Autodesk.Revit.Attributes;
using MiteRix.Core.Observability;
using MiteRix.Core.Providers;
using MiteRix.Core.Services.Contracts;

namespace MiteRix.Revit.Commands;

[Regeneration(RegenerationOption.Manual)]
[Transaction(TransactionMode.ReadOnly)]
internal class ShowAttachmentBrowserCommand : HostExternalCommand
{
    protected override Result ExecuteCore(ExternalCommandData commandData, ref string message, Autodesk.Revit.DB.ElementSet elements)
    {
        Logger.LogInformation("ShowAttachmentBrowserCommand executed");

        // The GUID identifies the registered AttachmentBrowser dockable pane.
        var paneId = new DockablePaneId(new Guid("{79620bca-d585-4d01-9478-0494ae151ccb}"));

        // In order to show or hide a Dockable Panel, use the command above to first retrieve the dockable panel
        var dockablePane = commandData.Application.GetDockablePane(paneId);

        // Telemetry is sent before the lookup, so it is recorded even when the pane is missing.
        ObservabilityTelemetry.TrackRibbonCommand(
            AppHostProvider.GetService<IObservabilityService>(),
            "code_element_explorer_command",
            State.VersionInfo);

        if (dockablePane != null)
        {
            // Each press toggles the pane between shown and hidden.
            if (dockablePane.IsShown())
            {
                // If the dockable pane is shown, hide it
                dockablePane.Hide();
                Logger.LogInformation("AttachmentBrowser dockable pane hidden");
            }
            else
            {
                // If the dockable pane is hidden, show it
                dockablePane.Show();
                Logger.LogInformation("AttachmentBrowser dockable pane shown");
            }
        }
        else
        {
            Logger.LogWarning("AttachmentBrowser dockable pane not found. Make sure it is registered.");
            // Panes register only at startup, so a missing pane needs a restart.
            message = "AttachmentBrowser dockable pane not found. Please restart Revit.";
            return Result.Failed;
        }

        return Result.Succeeded;
    }
}
