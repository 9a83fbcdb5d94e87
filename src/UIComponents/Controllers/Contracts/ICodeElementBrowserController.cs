/*
 * Drives the code element browser: loads item view models for a project with optional search text
 * and discipline filters, inserts an element with an option to uppercase its content, opens search
 * for a project and emits notifications.
 */
using MiteRix.Core.Domain;
using MiteRix.UIComponents.Controls.CodeElementBrowser;
using System.Collections.ObjectModel;

namespace MiteRix.UIComponents.Controllers.Contracts;

public interface ICodeElementBrowserController
{
    Task<ObservableCollection<CodeElementItemViewModel>> GetCodeElementViewModelsAsync(Project project, string searchText = null, CodeDiscipline? discipline = null);
    void InsertCodeElement(CodeElement element, bool uppercaseContent);
    void GoToSearch(Project project);
    void EmitNotification(string message, NotificationMessageType messageType);
}
