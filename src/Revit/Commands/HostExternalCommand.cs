/*
 * Gives every ribbon command one entry point: host logging starts first, ExecuteCore does the
 * work, and any exception escaping it is logged and becomes a Failed result.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using MiteRix.Core.Logging;

namespace MiteRix.Revit.Commands;

internal abstract class HostExternalCommand : HostCommandBase, IExternalCommand
{
    public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
    {
        BeginHostLogging();

        try
        {
            return ExecuteCore(commandData, ref message, elements);
        }
        catch (Exception ex)
        {
            LogCommandFailure(ex);
            // Revit shows this text to the user when Failed is returned.
            message = ex.Message;
            return Result.Failed;
        }
    }

    protected abstract Result ExecuteCore(ExternalCommandData commandData, ref string message, ElementSet elements);
}
