using MiteRix.Core.Domain;
using MiteRix.Core.Shared.Services.Contracts;
using MiteRix.Revit.Shared.DropHandlers;
using Autodesk.Revit.UI;

namespace MiteRix.Revit.Shared.Inserters;

/// <summary>
/// Revit implementation of IDocumentInserter.
/// Raises the insert external event with the target CodeElement,
/// which triggers the drop handler to perform the actual insertion.
/// </summary>
/// <remarks>
/// Creates a new RevitDocumentInserter with the specified external event and drop handler.
/// </remarks>
public class RevitDocumentInserter(ExternalEvent insertEvent, MiteRixDropHandler dropHandler) : IDocumentInserter
{
    /// <summary>
    /// Not null-checked, unlike the handler; a null event fails only when InsertDocument calls
    /// Raise.
    /// </summary>
    private readonly ExternalEvent _insertEvent = insertEvent;
    private readonly MiteRixDropHandler _insertHandler = dropHandler ?? throw new ArgumentNullException(nameof(dropHandler));

    /// <summary>
    /// Inserts a document (CodeElement) into the Revit model.
    /// Sets the drop handler's Commit property and raises the external event
    /// to trigger the actual insertion in the external calling context.
    /// </summary>
    /// <param name="commit">The code element to be inserted.</param>
    public void InsertDocument(CodeElement commit)
    {
        // The handler reads Commit when Revit runs the event, so it must be set before Raise; a
        // second call before then replaces the first element.
        _insertHandler.Commit = commit;
        // Raise only queues the request; insertion happens later in Revit's API context, not
        // inside this call.
        _insertEvent.Raise();
    }
}
