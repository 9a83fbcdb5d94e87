/*
 * Backs the project selector. It lists projects, reads which project the active file is linked to,
 * links or unlinks the file through the projects API, and opens the dashboard to create a project.
 * Linking and unlinking both update the shared state's ActiveProject. Each then queues a
 * ProjectSaved or ProjectDeleted notification for Revit, carrying the project as JSON.
 */
using System.Collections.ObjectModel;
using System.Diagnostics;
using MiteRix.Core;
using MiteRix.Core.Domain;
using MiteRix.Core.Services.Contracts;
using MiteRix.Core.Shared.Services.Contracts;
using MiteRix.UIComponents.Controllers.Contracts;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace MiteRix.UIComponents.Controllers;

/// <summary>
/// Links the state's active file to a project through its attachment, and tells Revit through a
/// queued notification whose body is the project.
/// </summary>
public class ProjectSelectorController : IProjectSelectorController
{
    private readonly ILogger<ProjectSelectorController> _logger;
    private readonly IToolsPlatformProjectsAPIClient _projectsClient;
    private readonly IStateService _stateService;
    private readonly INotificationService _notificationService;
    private readonly IConfiguration _configuration;

    public ProjectSelectorController(ILogger<ProjectSelectorController> logger, IToolsPlatformProjectsAPIClient projectsClient,
        IStateService stateService, INotificationService notificationService, IConfiguration configuration)
    {
        _logger = logger;
        _projectsClient = projectsClient;
        _stateService = stateService;
        _notificationService = notificationService;
        _configuration = configuration;
    }

    public async Task<ObservableCollection<Project>> GetProjectsAsync()
    {
        var response = await _projectsClient.ListProjectsAsync();
        // A null response or null Items gives an empty collection.
        return new ObservableCollection<Project>(response?.Items ?? new List<Project>());
    }

    public async Task<Project> SetActiveProjectAsync(Project project)
    {
        _logger.LogInformation("Linking file {FileId} to project {ProjectId}", _stateService.ActiveFileId, project?.Id);
        // The attachment is created first, so if the call throws, the state keeps its old project
        // and no notification goes out.
        await _projectsClient.CreateAttachmentAsync(project.Id, _stateService.ActiveFileId);
        _stateService.ActiveProject = project;
        EmitNotification(project, NotificationMessageType.ProjectSaved);
        return project;
    }

    /// <summary>
    /// No file id, or a file with no attachment, gives null; a found project becomes the state's.
    /// </summary>
    public async Task<Project> GetActiveProjectAsync(string activeFileId)
    {
        if (string.IsNullOrEmpty(activeFileId))
        {
            return null;
        }
        var attachment = await _projectsClient.GetAttachmentByFileIdAsync(activeFileId);
        // Only a null ProjectId stops here; any other id, even an empty one, is looked up.
        if (attachment?.ProjectId == null)
        {
            return null;
        }
        // The fetched project is stored in the state and returned in one step.
        return _stateService.ActiveProject = await _projectsClient.GetProjectAsync(attachment.ProjectId);
    }

    public void CancelSelection()
    {
        _logger.LogInformation("Project selection cancelled");
    }

    public void CreateProject()
    {
        var dashboardUrl = _configuration.GetValue<string>(Constants.ConfigValueNames.ToolsDashboardURL);
        // Opens the dashboard's new-project page in the default browser, with any trailing slash
        // on the base removed.
        Process.Start(new ProcessStartInfo(dashboardUrl.TrimEnd('/') + "/projects/new") { UseShellExecute = true });
    }

    /// <summary>
    /// Reads the file id before its first await, so a caller clearing it right after still
    /// unlinks the right file.
    /// </summary>
    public async Task UnlinkProject()
    {
        // The project is kept before it is cleared from the state, so the deletion notice can
        // still carry it.
        var project = _stateService.ActiveProject;
        await _projectsClient.DeleteAttachmentByFileIdAsync(_stateService.ActiveFileId);
        _stateService.ActiveProject = null;
        EmitNotification(project, NotificationMessageType.ProjectDeleted);
    }

    public void EmitNotification(Project project, NotificationMessageType type)
    {
        // A null project serializes to the JSON text null.
        _notificationService.SendNotification(type, NotificationPartyType.Revit, NotificationPartyType.App,
            JsonConvert.SerializeObject(project), _stateService.ActiveUser.SytarexUserId);
    }
}
