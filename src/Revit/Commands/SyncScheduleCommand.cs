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
internal class SyncScheduleCommand : HostExternalCommand
{
    protected override Result ExecuteCore(ExternalCommandData commandData, ref string message, Autodesk.Revit.DB.ElementSet elements)
    {
        try
        {
            Logger.LogInformation("SyncScheduleCommand Pressed");
            ObservabilityTelemetry.TrackRibbonCommand(
                AppHostProvider.GetService<IObservabilityService>(),
                "sync_schedule_command",
                State.VersionInfo);

            //in order the share the Revit model - save the current model as an rvt
            //and extract its server path if part of a central model. This path is
            //then used to connect to the model when the extrenal window is spawned.
            var attachmentService = new AttachmentService(commandData.Application.ActiveUIDocument.Document);
            var filePath = attachmentService.AttachFile();

            // Helper windows read the mode keyword first, then the path, split by a single space;
            // a path with spaces arrives as several words.
            var appArgument = "SYNC_SCHEDULE " + filePath;

            Logger.LogInformation("Calling Sync Schedule Window with Args {Args}", appArgument);
            // The process handle is kept in State through the ref so it can be shut down on
            // logout.
            State.LaunchProcess(ref State.SyncScheduleWindowProcess, appArgument);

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
