using MiteRix.Core.Domain;
using MiteRix.Core.Shared.Domain;
using MiteRix.Core.Services.Contracts;
using MiteRix.Revit.Services;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Microsoft.Extensions.Logging;
using System;

namespace MiteRix.Revit.Shared.DropHandlers;

/// <summary>
/// Handles drag-and-drop operations for MiteRix CodeElement objects into Revit views.
/// Places a text annotation (with the Link appended) at the picked point on the active view.
/// </summary>
public partial class MiteRixDropHandler : IControllableDropHandler
{
    private readonly ILogger<MiteRixDropHandler> _logger;
    private readonly IStateService _stateService;

    /// <summary>
    /// The code element to be inserted or dropped. Set by external callers (e.g. InsertDocumentExternalEventHandler) before raising the event.
    /// </summary>
    public CodeElement? Commit { get; set; }

    /// <summary>
    /// Initializes a new instance of the MiteRix drop handler with the specified logger and state service.
    /// </summary>
    /// <param name="logger">The logger used for tracking operations performed by this handler.</param>
    /// <param name="stateService">The state service used to obtain user authentication state.</param>
    public MiteRixDropHandler(
        ILogger<MiteRixDropHandler> logger,
        IStateService stateService)
    {
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        _stateService = stateService ?? throw new ArgumentNullException(nameof(stateService));
    }

    /// <summary>
    /// Determines whether the drop operation can be executed.
    /// Validates user authentication and view type before allowing the drop.
    /// </summary>
    /// <param name="document">The Revit document.</param>
    /// <param name="data">The data being dropped (e.g. CodeElement).</param>
    /// <param name="dropViewId">The ID of the view where the drop is intended.</param>
    /// <returns>True if the drop operation is allowed, false otherwise.</returns>
    public bool CanExecute(UIDocument document, object data, ElementId dropViewId)
    {
        try
        {
            // Logs before the null check, so every value uses null-propagation to keep logging
            // from throwing.
            _logger.LogInformation($"CanExecute called for document: {document?.Document?.Title}, data type: {data?.GetType().Name}, viewId: {dropViewId}");
            if (document?.Document == null)
            {
                _logger.LogWarning("CanExecute: Document is null");
                return false;
            }

            // A missing ActiveUser counts as unauthenticated, since null never equals
            // AuthState.AUTHORIZED.
            if (_stateService.ActiveUser?.AuthState != AuthState.AUTHORIZED)
            {
                _logger.LogWarning("CanExecute: User is not authenticated");
                return false;
            }

            // This reads the static State rather than the passed UIDocument; both must be set for
            // the drop to proceed.
            if (State.ActiveDocument == null)
            {
                _logger.LogWarning("CanExecute: No active document");
                return false;
            }

            // A missing or non-view element id gives null here, not an exception.
            var view = document.Document.GetElement(dropViewId) as View;
            if (view == null)
            {
                _logger.LogWarning("CanExecute: Could not get view from dropViewId");
                return false;
            }

            if (!IsSupportedViewType(view))
            {
                _logger.LogWarning($"CanExecute: View type {view.ViewType} is not supported for dropping");
                return false;
            }

            _logger.LogInformation("CanExecute: Drop operation is allowed");
            return true;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error in CanExecute method");
            // Any exception, including from the state service, is reported as "not allowed" rather
            // than rethrown.
            return false;
        }
    }

    /// <summary>
    /// Executes the drop operation: inserts a text annotation with the code element's text and Link
    /// at the point selected by the user (PickPoint).
    /// </summary>
    /// <param name="document">The Revit document.</param>
    /// <param name="data">The dropped data (unused; the code element is taken from <see cref="Commit"/>).</param>
    public void Execute(UIDocument document, object data)
    {
        try
        {
            _logger.LogInformation($"Execute called for document: {document?.Document?.Title}, data type: {data?.GetType().Name}");

            var codeElement = Commit;
            if (codeElement == null)
            {
                _logger.LogWarning("Execute: No code element (Commit) is set");
                return;
            }

            // Let user pick the point where the text note should be placed
            var point = document!.Selection.PickPoint("Pick a point to place the text annotation");

            // PickPoint normally throws OperationCanceledException on cancel, which the catch
            // below handles; this null check is a second guard.
            if (point == null)
            {
                _logger.LogInformation("Execute: User cancelled point selection");
                return;
            }

            // Uses the view active after the pick, not the view id CanExecute validated.
            var view = document.ActiveView;

            // Text content for the note: for search results use highlighted content with link; otherwise use title
            var noteText = GetInsertText(codeElement);
            // An empty Title or empty search content with empty link still yields "\n", which
            // passes this check and is inserted.
            if (string.IsNullOrWhiteSpace(noteText))
            {
                _logger.LogWarning("Execute: Code element has no text to insert (ElementId: {ElementId})", codeElement.Id);
                return;
            }

            // Errors from the insert are logged and rethrown, so the caller can tell the user that
            // nothing was placed.
            AnnotationService.InsertAnnotation(document.Document, view.Id, point, noteText);

            _logger.LogInformation("Execute: Code element inserted successfully");
        }
        catch (Autodesk.Revit.Exceptions.OperationCanceledException)
        {
            _logger.LogInformation("Execute: User cancelled point selection");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error in Execute method");
            throw;
        }
    }

    private static string GetInsertText(CodeElement element)
    {
        if (element?.Content is CodeSearchResultContent searchResultContent)
            return GetCodeSearchResultContentString(searchResultContent);
        // Any other content falls back to the title, or empty when there is none.
        return element?.Title ?? string.Empty;
    }

    private static string GetCodeSearchResultContentString(CodeSearchResultContent content)
    {
        // Highlighted text wins when non-empty; otherwise the plain content, with null treated as
        // empty.
        var text = string.IsNullOrEmpty(content.HighlightedContent) ? (content.Content ?? string.Empty) : content.HighlightedContent;
        // A null Link concatenates as empty, leaving a trailing newline.
        return text + "\n" + content.Link;
    }
}
