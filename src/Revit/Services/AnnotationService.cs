/*
 * Inserts a left-aligned, horizontal text note at a point in a view, inside its own transaction.
 * It uses the document's default text note type and a width clamped to the range that type allows.
 */
using Autodesk.Revit.DB;
using MiteRix.Core.Logging;
using Microsoft.Extensions.Logging;

namespace MiteRix.Revit.Services
{
  public static class AnnotationService
  {
    private static ILogger _logger;
    private static ILogger Logger => _logger ??= HostLogging.GetLogger(typeof(AnnotationService));
    public static void InsertAnnotation(Document doc, ElementId viewId, XYZ location, string text)
    {
      // The using block disposes the transaction, so anything thrown before Commit leaves nothing
      // committed.
      using (Transaction t = new Transaction(doc, "Insert Annotation"))
      {
        t.Start();

        // Get the default text type for the document, instead of relying on a specific Element lookup
        ElementId symbolId = doc.GetDefaultElementTypeId(ElementTypeGroup.TextNoteType);

        // Default width in feet
        double width = 0.2;

        // Clamping example: with a minimum of 0.25 ft, the 0.2 ft default becomes 0.25; with a
        // maximum of 0.1 ft, it becomes 0.1.
        double minWidth = TextElement.GetMinimumAllowedWidth(doc, symbolId);
        double maxWidth = TextElement.GetMaximumAllowedWidth(doc, symbolId);

        if (width < minWidth)
        {
          width = minWidth;
        }
        else if (width > maxWidth)
        {
          width = maxWidth;
        }

        var options = new TextNoteOptions(symbolId);
        options.HorizontalAlignment = HorizontalTextAlignment.Left;
        // Rotation of 0 is horizontal
        options.Rotation = 0;
        TextNote.Create(doc, viewId, location, width, text, options);

        t.Commit();
      }
    }
  }
}
