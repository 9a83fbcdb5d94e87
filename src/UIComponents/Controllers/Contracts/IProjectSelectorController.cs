/*
 * Serves the project picker: lists projects, sets the active project or finds it from a file id,
 * cancels, creates or unlinks, and emits a notification for a project with a message type.
 */
using MiteRix.Core.Domain;
using System.Collections.ObjectModel;

namespace MiteRix.UIComponents.Controllers.Contracts;
public interface IProjectSelectorController
{
    Task<ObservableCollection<Project>> GetProjectsAsync();
    Task<Project> SetActiveProjectAsync(Project project);
    Task<Project> GetActiveProjectAsync(string activeFileId);
    void CancelSelection();
    void CreateProject();
    Task UnlinkProject();

    void EmitNotification(Project project, NotificationMessageType type);

}
