using MiteRix.Core.Domain;

namespace MiteRix.Core.Shared.Services.Contracts
{
    /// <summary>
    /// Places a code element into the host document.
    /// </summary>
    public interface IDocumentInserter
    {
        void InsertDocument(CodeElement commit);
    }
}
