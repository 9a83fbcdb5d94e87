using MiteRix.Autocad.Commands;
using Autodesk.AutoCAD.ApplicationServices.Core;
using MiteRix.Core.Domain;
using MiteRix.Core.Shared.Services.Contracts;

namespace MiteRix.Autocad.Shared.Inserters
{
    /// <summary>
    /// Inserts code element content into the active AutoCAD drawing via INSERTCODE command.
    /// </summary>
    internal class AutocadDocumentInserter : IDocumentInserter
    {
        /// <summary>
        /// The trailing space acts as Enter, so the command runs without waiting for more input.
        /// </summary>
        public const string InsertCodeElementCommand = "MITERIX_INSERTCODE ";
        /// <summary>
        /// Stages the element and queues the insert command; null input or no active document does
        /// nothing.
        /// </summary>
        public void InsertDocument(CodeElement commit)
        {
            if (commit == null)
                return;

            var doc = Application.DocumentManager.MdiActiveDocument;
            if (doc == null)
                return;

            // Must be set before queuing, because the queued command reads and then clears this
            // value.
            PendingCodeElementInsert.Value = commit;
            doc.SendStringToExecute(InsertCodeElementCommand, true, false, false);
        }
    }

    /// <summary>Static holder so INSERTCODE can use the selected element.</summary>
    internal static class PendingCodeElementInsert
    {
        public static CodeElement Value { get; set; }
    }
}
