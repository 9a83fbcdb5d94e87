/*
 * Opens the about window as a separate process tracked in shared State; errors are logged and
 * shown in a message box, then Failed is returned.
 */
using Autodesk.Revit.UI;
using Autodesk.Revit.Attributes;
using System.Windows;

namespace MiteRix.Revit.Commands;

[Transaction(TransactionMode.ReadOnly)]
[Regeneration(RegenerationOption.Manual)]
internal class ShowAboutCommand : HostExternalCommand
{
    protected override Result ExecuteCore(ExternalCommandData commandData, ref string message, Autodesk.Revit.DB.ElementSet elements)
    {
        try
        {
            Logger.LogInformation("ShowAboutCommand Pressed");
            // The field is passed by ref so the call can read and replace the shared process
            // entry.
            State.LaunchProcess(ref State.AboutWindowProcess, "ABOUT");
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
