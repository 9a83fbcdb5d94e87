using Autodesk.Revit.DB;

namespace MiteRix.Revit.Shared.DropHandlers;

public partial class MiteRixDropHandler
{
    /// <summary>
    /// Text notes go on plans, sections, details, drafting views and sheets.
    /// </summary>
    private static bool IsSupportedViewType(View view)
    {
        return view.ViewType is ViewType.FloorPlan or ViewType.CeilingPlan or ViewType.AreaPlan or ViewType.EngineeringPlan
            or ViewType.Section or ViewType.Detail or ViewType.DraftingView or ViewType.DrawingSheet;
    }
}
