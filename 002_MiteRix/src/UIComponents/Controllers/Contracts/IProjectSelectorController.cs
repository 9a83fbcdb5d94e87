using MiteRix.Core.Domain;
using MiteRix.Core.Services.Contracts;
#if !ZWCAD_2025
using MiteRix.UIComponents.Services.Contracts;
#endif
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace MiteRix.UIComponents.Controllers.Contracts
{
    public interface IProjectSelectorController
    {
        Task<ObservableCollection<Project>> GetProjectsAsync();

        Task<Project> SetActiveProjectAsync(Project project);

        Task<Project?> GetActiveProjectAsync(string activeFileId);

        void CancelSelection();

        void CreateProject();
        Task UnlinkProject();

        void EmitNotification(Project project, NotificationMessageType type);
    }
}
