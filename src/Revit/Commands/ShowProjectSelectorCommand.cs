using Autodesk.Revit.UI;
using Autodesk.Revit.Attributes;
using System.Windows;
using MiteRix.Core.Observability;
using MiteRix.Core.Providers;
using MiteRix.Core.Services.Contracts;
using MiteRix.Revit.Shared.Services;

namespace MiteRix.Revit.Commands;

[Transaction(TransactionMode.ReadOnly)]
[Regeneration(RegenerationOption.Manual)]
internal class ShowProjectSelectorCommand : HostExternalCommand
{
    protected override Result ExecuteCore(ExternalCommandData commandData, ref string message, Autodesk.Revit.DB.ElementSet elements)
    {
        try
        {
            Logger.LogInformation("ShowProjectSelectorCommand Pressed");
            ObservabilityTelemetry.TrackRibbonCommand(
                AppHostProvider.GetService<IObservabilityService>(),
                "project_selector_command",
                State.VersionInfo);

            //in order the share the Revit model - save the current model as an rvt
            //and extract its server path if part of a central model. This path is
            //then used to connect to the model when the extrenal window is spawned.
            var attachmentService = new AttachmentService(commandData.Application.ActiveUIDocument.Document);
            var filePath = attachmentService.AttachFile();

            // Mode keyword then path, one space apart; the window must read everything after the
            // keyword as the path.
            var appArgument = "PROJECT_SELECTOR " + filePath;

            Logger.LogInformation("Calling Project Selector Window with Args {Args}", appArgument);
            // The process handle is kept in State through the ref so logout can close this window.
            State.LaunchProcess(ref State.ProjectSelectorWindowProcess, appArgument);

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
