using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using MiteRix.Revit.Shared.DropHandlers;

namespace MiteRix.Revit.Shared.ExternalEventHandlers;

/// <summary>
/// Provides an external event handler for inserting documents into the Revit model.
/// </summary>
public class InsertDocumentExternalEventHandler : IExternalEventHandler
{
    private readonly MiteRixDropHandler _dropHandler;

    public InsertDocumentExternalEventHandler(MiteRixDropHandler dropHandler)
    {
        _dropHandler = dropHandler ?? throw new ArgumentNullException(nameof(dropHandler));
    }

    /// <summary>
    /// Executes the insertion of code element (from Commit in the drop handler) into the Revit model.
    /// Validates the document and view are open and the code element is ready, then calls Execute to place the element.
    /// </summary>
    /// <param name="app">The current Revit UIApplication instance</param>
    public void Execute(UIApplication app)
    {
        try
        {
            var uiDoc = app.ActiveUIDocument;
            // Checks run in order document, element, view, then view type, so the user sees the
            // first missing prerequisite.
            if (uiDoc?.Document == null)
            {
                TaskDialog.Show("MiteRix", "Open a Revit document before inserting a code element.");
                return;
            }

            if (_dropHandler.Commit == null)
            {
                TaskDialog.Show("MiteRix", "No code element is ready to insert. Select an element in the browser and try again.");
                return;
            }

            var activeView = uiDoc.ActiveView;
            if (activeView == null)
            {
                TaskDialog.Show("MiteRix", "Open a view before inserting a code element.");
                return;
            }

            // CanExecute also returns false for a signed-out user or a missing
            // State.ActiveDocument, yet the message shown names only the view type.
            if (!_dropHandler.CanExecute(uiDoc, _dropHandler.Commit, activeView.Id))
            {
                TaskDialog.Show("MiteRix", "Cannot insert on the current view. Open a plan, section, detail, drafting view, or sheet and try again.");
                return;
            }

            // Commit is passed as data but Execute reads Commit itself, so the argument only feeds
            // its log line.
            _dropHandler.Execute(uiDoc, _dropHandler.Commit);
        }
        catch (Autodesk.Revit.Exceptions.OperationCanceledException)
        {
            // User cancelled point selection - silently ignore
        }
        catch (Exception ex)
        {
            // Any other failure is shown to the user instead of escaping into Revit's external
            // event dispatch.
            TaskDialog.Show("MiteRix", $"Insert failed: {ex.Message}");
        }
    }

    /// <summary>
    /// Gets the name identifier for this external event handler.
    /// </summary>
    /// <returns>The string name of this handler</returns>
    public string GetName()
    {
        // Revit uses this name to identify the handler; it follows the class name if the class is
        // renamed.
        return nameof(InsertDocumentExternalEventHandler);
    }
}
