/*
 * Inserts a single CodeElement as document content.
 */
using MiteRix.Core.Domain;

namespace MiteRix.Core.Shared.Services.Contracts;

public interface IDocumentInserter
{
    void InsertDocument(CodeElement commit);
}
