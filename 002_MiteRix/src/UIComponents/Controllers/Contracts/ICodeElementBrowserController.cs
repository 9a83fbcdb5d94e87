using MiteRix.Core.Domain;
using MiteRix.Core.Shared.Domain;
#if !ZWCAD_2025
using MiteRix.UIComponents.Controls.CodeElementBrowser;
using MiteRix.UIComponents.Services.Contracts;
#endif
using MiteRix.UIComponents.Views.CodeElementBrowser;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace MiteRix.UIComponents.Controllers.Contracts
{
    public interface ICodeElementBrowserController
    {
        /// <summary>
        /// Loads and provides CodeElementItemViewModel instances for the specified project (and optional filters).
        /// </summary>
        /// <param name="project">The active project.</param>
        /// <param name="searchText">Optional search text filter.</param>
        /// <param name="discipline">Optional discipline filter.</param>
        /// <returns>A collection of CodeElementItemViewModel instances.</returns>
        public Task<ObservableCollection<MiteRix.UIComponents.Controls.CodeElementBrowser.CodeElementItemViewModel>> GetCodeElementViewModelsAsync(
            Project project, string searchText = null, CodeDiscipline? discipline = null);

        void InsertCodeElement(CodeElement element, bool uppercaseContent);

        void GoToSearch(Project project);

        void EmitNotification(string message, NotificationMessageType messageType);
    }
}
