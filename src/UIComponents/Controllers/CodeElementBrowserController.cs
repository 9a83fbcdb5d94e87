/*
 * Backs the code element browser. It lists a project's code elements as view models, inserts a
 * chosen one into the host document (optionally upper-cased), opens the dashboard search for a
 * project, and queues notifications for Revit. The project and element come from the caller; only
 * the notification reads the shared state, for the active user's id.
 */
using System.Collections.ObjectModel;
using System.Diagnostics;
using MiteRix.Core;
using MiteRix.Core.Domain;
using MiteRix.Core.Services.Contracts;
using MiteRix.Core.Shared.Services.Contracts;
using MiteRix.UIComponents.Controllers.Contracts;
using MiteRix.UIComponents.Controls.CodeElementBrowser;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

namespace MiteRix.UIComponents.Controllers;

/// <summary>
/// Lists the code elements of a project through the projects API and hands one to the host's
/// document inserter.
/// </summary>
public class CodeElementBrowserController : ICodeElementBrowserController
{
    private readonly ILogger<CodeElementBrowserController> _logger;
    private readonly IToolsPlatformProjectsAPIClient _projectsClient;
    private readonly IDocumentInserter _documentInserter;
    private readonly INotificationService _notificationService;
    private readonly IStateService _stateService;
    private readonly IConfiguration _configuration;

    public CodeElementBrowserController(ILogger<CodeElementBrowserController> logger, IToolsPlatformProjectsAPIClient projectsClient,
        IDocumentInserter documentInserter, INotificationService notificationService, IStateService stateService, IConfiguration configuration)
    {
        _logger = logger;
        _projectsClient = projectsClient;
        _documentInserter = documentInserter;
        _notificationService = notificationService;
        _stateService = stateService;
        _configuration = configuration;
    }

    public async Task<ObservableCollection<CodeElementItemViewModel>> GetCodeElementViewModelsAsync(Project project, string searchText = null, CodeDiscipline? discipline = null)
    {
        var response = await _projectsClient.ListCodeElementsAsync(project.Id, searchText, discipline);
        // A response with no Items gives an empty collection.
        return new ObservableCollection<CodeElementItemViewModel>((response.Items ?? new List<CodeElement>()).Select(e => new CodeElementItemViewModel(e)));
    }

    /// <summary>
    /// Upper-casing works on a copy, so the listed element keeps its text.
    /// </summary>
    public void InsertCodeElement(CodeElement element, bool uppercaseContent)
    {
        // Only search-result content is copied and upper-cased. An element with other content is
        // inserted as listed, even when upper-casing is asked.
        if (uppercaseContent && element.Content is CodeSearchResultContent c)
        {
            // The element title, the content and the highlighted content are upper-cased. The
            // inner title, link, section id and search query keep their case.
            element = new CodeElement
            {
                Id = element.Id, AttachmentId = element.AttachmentId, ContentType = element.ContentType, Status = element.Status,
                Discipline = element.Discipline, Title = element.Title?.ToUpperInvariant(),
                Content = new CodeSearchResultContent
                {
                    Type = c.Type, Title = c.Title, Link = c.Link, SectionId = c.SectionId, SearchQuery = c.SearchQuery,
                    Content = c.Content?.ToUpperInvariant(), HighlightedContent = c.HighlightedContent?.ToUpperInvariant()
                }
            };
        }
        _logger.LogInformation("Inserting code element {Id}", element.Id);
        // The inserter supplied by the host writes the element into its document.
        _documentInserter.InsertDocument(element);
    }

    public void GoToSearch(Project project)
    {
        var dashboardUrl = _configuration.GetValue<string>(Constants.ConfigValueNames.ToolsDashboardURL);
        // A trailing slash on the configured URL is dropped, so a base ending in "/" with project
        // 42 gives ".../search?projectId=42". No project leaves the id empty.
        Process.Start(new ProcessStartInfo($"{dashboardUrl.TrimEnd('/')}/search?projectId={project?.Id}") { UseShellExecute = true });
    }

    public void EmitNotification(string message, NotificationMessageType messageType)
    {
        // The message text is the body as given, sent under the active user's id, so the state
        // needs an active user here.
        _notificationService.SendNotification(messageType, NotificationPartyType.Revit, NotificationPartyType.App,
            message, _stateService.ActiveUser.SytarexUserId);
    }
}
