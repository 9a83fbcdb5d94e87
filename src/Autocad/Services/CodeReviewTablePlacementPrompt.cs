/*
 * Asks the user for two points that define the CODE REVIEW table area and returns them as a
 * placement value. The first point is picked freely; the second is picked with a dashed rectangle
 * anchored at the first. Cancelling either pick returns false with a default placement. The second
 * point must lie at least 0.5 units right of the first and at least 0.5 units away vertically, in
 * either direction. Otherwise the user is told and false is returned without prompting again.
 */
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;

namespace MiteRix.Autocad.Services;

/// <summary>
/// User-specified corners for the CODE REVIEW table area.
/// </summary>
public readonly struct CodeReviewTablePlacement
{
    public CodeReviewTablePlacement(Point3d topLeft, Point3d bottomRight)
    {
        TopLeft = topLeft;
        BottomRight = bottomRight;
    }

    public Point3d TopLeft { get; }

    public Point3d BottomRight { get; }

    /// <summary>
    /// Width is at least 0.5 whenever TryPrompt builds the placement. Height uses the absolute
    /// difference, so corner Y values of 5 and 7 give 2 in either order.
    /// </summary>
    public double Width => BottomRight.X - TopLeft.X;

    public double Height => Math.Abs(BottomRight.Y - TopLeft.Y);
}

/// <summary>
/// Prompts the user to pick the top-left and bottom-right corners of the CODE REVIEW table area.
/// </summary>
internal static class CodeReviewTablePlacementPrompt
{
    private const double MinExtent = 0.5;

    public static bool TryPrompt(
        Editor editor,
        out CodeReviewTablePlacement placement,
        string topLeftMessage = "\nSpecify top-left corner of CODE REVIEW table area: ",
        string bottomRightMessage = "\nSpecify bottom-right corner: ")
    {
        placement = default;

        if (editor is null)
        {
            throw new ArgumentNullException(nameof(editor));
        }

        var topLeftResult = editor.GetPoint(topLeftMessage);

        if (topLeftResult.Status != PromptStatus.OK)
        {
            return false;
        }

        var cornerOptions = new PromptCornerOptions(bottomRightMessage, topLeftResult.Value)
        {
            AllowNone = false,
            UseDashedLine = true
        };
        var bottomRightResult = editor.GetCorner(cornerOptions);

        if (bottomRightResult.Status != PromptStatus.OK)
        {
            return false;
        }

        if (bottomRightResult.Value.X < topLeftResult.Value.X + MinExtent)
        {
            editor.WriteMessage("\nBottom-right must be to the right of top-left. Try again.\n");
            return false;
        }

        if (Math.Abs(bottomRightResult.Value.Y - topLeftResult.Value.Y) < MinExtent)
        {
            editor.WriteMessage("\nSpecified area is too small. Try again.\n");
            return false;
        }

        placement = new CodeReviewTablePlacement(topLeftResult.Value, bottomRightResult.Value);
        return true;
    }
}
