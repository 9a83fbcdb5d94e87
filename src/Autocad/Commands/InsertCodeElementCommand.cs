/*
 * Inserts the code element staged in PendingCodeElementInsert as an MText block in a paper layout
 * of the active drawing. AutocadDocumentInserter stores the element and then sends
 * MITERIX_INSERTCODE to the command line, so Execute picks it up later as a normal command.
 * Execute turns the element into text, activates a paper layout, asks for two corners and passes
 * them to InsertMText. InsertMText writes the entity inside one transaction. The pending element
 * is cleared in every path once the try block is entered, so each staged element is used at most
 * once.
 */
using MiteRix.Core.Domain;
using MiteRix.Core.Logging;
using MiteRix.Core.Observability;
using MiteRix.Core.Providers;
using MiteRix.Core.Services.Contracts;
using MiteRix.Core.Shared.Domain;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using MiteRix.Autocad.Services;
using MiteRix.Autocad.Shared.Inserters;
using MiteRix.UIComponents.Controllers.Contracts;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

using Document = Autodesk.AutoCAD.ApplicationServices.Document;
using CommandFlags=Autodesk.AutoCAD.Runtime.CommandFlags;

namespace MiteRix.Autocad.Commands
{
    public class InsertCodeElementCommand : HostCommandBase
    {
        /// <summary>
        /// Every insert uses this fixed height, in drawing units, whatever the size of the picked
        /// area.
        /// </summary>
        private const double DefaultTextHeight = 0.125;

        [CommandMethod("MITERIX_INSERTCODE")]
        public void Execute()
        {
            BeginHostLogging();
            var doc = Application.DocumentManager.MdiActiveDocument;
            // This return comes before the try, so the pending element is not cleared on this
            // path.
            if (doc == null)
                return;

            // The element is read before the try so that the finally block can clear it whether
            // the insert succeeds, is cancelled or throws.
            var element = PendingCodeElementInsert.Value;
            try
            {
                if (element == null)
                {
                    doc.Editor.WriteMessage("\nNo code element to insert. Use the Code Element Browser to select an element and click Insert.\n");
                    return;
                }

                string text = GetCodeElementText(element);
                // Text that is only whitespace counts as empty and stops the insert before any
                // layout change or prompt.
                if (string.IsNullOrWhiteSpace(text))
                {
                    doc.Editor.WriteMessage("\nNo content to insert for this code element.\n");
                    return;
                }

                // The paper layout is activated before the corner prompts and before InsertMText
                // writes into the current layout's space block.
                if (!PaperLayoutInsertionHelper.TryActivatePaperLayoutForInsertion(doc, out var activateError))
                {
                    doc.Editor.WriteMessage("\n" + activateError + "\n");
                    return;
                }

                // Any false result, including an aborted pick, is reported as a cancel.
                if (!CodeReviewTablePlacementPrompt.TryPrompt(
                        doc.Editor,
                        out var placement,
                        "\nSpecify top-left corner of code element text area: ",
                        "\nSpecify bottom-right corner: "))
                {
                    doc.Editor.WriteMessage("\nInsert cancelled.\n");
                    return;
                }

                InsertMText(doc, placement, text);
                doc.Editor.WriteMessage("\nCode element inserted.\n");
            }
            finally
            {
                PendingCodeElementInsert.Value = null;
            }
        }

        /// <summary>
        /// Plain text for MText: prefers highlighted content with link if content is CodeSearchResultContent.
        /// </summary>
        private static string GetCodeElementText(CodeElement element)
        {
            // Highlighted content is used over the raw Content, and the link goes on its own line.
            // For example, an empty HighlightedContent, Content "abc" and Link "L" give "abc\nL".
            // Any other content type falls back to the Title, or "" when there is none.
            if (element?.Content is CodeSearchResultContent searchResult)
            {
                string body = string.IsNullOrEmpty(searchResult.HighlightedContent)
                    ? searchResult.Content ?? string.Empty
                    : searchResult.HighlightedContent;
                if (!string.IsNullOrEmpty(searchResult.Link))
                    return body + "\n" + searchResult.Link;
                return body;
            }
            return element?.Title ?? string.Empty;
        }

        private void InsertMText(Document doc, CodeReviewTablePlacement placement, string text)
        {
            Database db = doc.Database;
            using (var tr = db.TransactionManager.StartTransaction())
            {
                BlockTableRecord btr = PaperLayoutInsertionHelper.GetCurrentLayoutSpaceBlock(tr, db);

                using (var mtext = new MText())
                {
                    mtext.SetDatabaseDefaults(db);
                    // With a TopLeft attachment, Location is the picked upper-left corner and the
                    // text grows downward from it.
                    mtext.Attachment = AttachmentPoint.TopLeft;
                    mtext.Location = placement.TopLeft;
                    mtext.TextHeight = DefaultTextHeight;
                    mtext.Width = placement.Width;
                    // MText treats "\P" as a paragraph break, so each plain newline becomes a line
                    // break in the drawing.
                    mtext.Contents = text?.Replace("\n", "\\P") ?? string.Empty;

                    btr.AppendEntity(mtext);
                    tr.AddNewlyCreatedDBObject(mtext, true);
                }

                // If the transaction is disposed without this commit, the appended MText is
                // discarded.
                tr.Commit();
            }
            Logger.LogInformation("Code element MText inserted successfully.");
        }

    }
}
