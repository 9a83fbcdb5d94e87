/*
 * Answers each insert request by showing an informational WPF message box; the code element passed
 * in is neither used nor inserted anywhere.
 */
using System.Windows;
using MiteRix.Core.Domain;
using MiteRix.Core.Shared.Services.Contracts;

namespace MiteRix.App.Inserters
{
    internal class MockDocumentInserter : IDocumentInserter
    {
        public void InsertDocument(CodeElement commit)
        {
            MessageBox.Show("Mock document insert event triggered.", "InsertDocumentAsync", MessageBoxButton.OK, MessageBoxImage.Information);
        }
    }
}
