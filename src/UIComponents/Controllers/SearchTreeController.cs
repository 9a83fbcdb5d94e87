/*
 * Feeds the search tree window. It loads root and child content nodes and searches content within
 * the active project's code set. Each node is wrapped as a TreeNodeViewModel that remembers the
 * root it came from. Placing content queues a PlaceAnnotation notification. The window's view
 * model is set into SearchTree from outside, and the tree-root edits work on it. The active
 * project is looked up afresh from the state's file id on each search.
 */
using System.Collections.ObjectModel;
using System.Diagnostics;
using MiteRix.Core;
using MiteRix.Core.Domain;
using MiteRix.Core.Services.Contracts;
using MiteRix.Core.Shared.Domain;
using MiteRix.Core.Shared.Services.Contracts;
using MiteRix.UIComponents.Controllers.Contracts;
using MiteRix.UIComponents.Views.SearchTree;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace MiteRix.UIComponents.Controllers;

/// <summary>
/// Builds tree nodes from the content API and sends content to Revit as a PlaceAnnotation
/// notification whose body is the content.
/// </summary>
public class SearchTreeController : ISearchTreeController
{
    private readonly ILogger<SearchTreeController> _logger;
    private readonly IToolsPlatformContentAPIClient _contentClient;
    private readonly IToolsPlatformProjectsAPIClient _projectsClient;
    private readonly IStateService _stateService;
    private readonly INotificationService _notificationService;
    private readonly IConfiguration _configuration;

    public SearchTreeController(ILogger<SearchTreeController> logger, IToolsPlatformContentAPIClient contentClient,
        IToolsPlatformProjectsAPIClient projectsClient, IStateService stateService, INotificationService notificationService,
        IConfiguration configuration)
    {
        _logger = logger;
        _contentClient = contentClient;
        _projectsClient = projectsClient;
        _stateService = stateService;
        _notificationService = notificationService;
        _configuration = configuration;
    }

    /// <summary>
    /// Must be set before RemoveNodeFromTreeRoots or AddNodeToTreeRoots is called.
    /// </summary>
    public SearchTreeWindowViewModel SearchTree { get; set; }

    /// <summary>
    /// The project linked to the state's active file, or null when there is none.
    /// </summary>
    public async Task<Project> GetActiveProjectAsync()
    {
        if (string.IsNullOrEmpty(_stateService.ActiveFileId))
        {
            return null;
        }
        var attachment = await _projectsClient.GetAttachmentByFileIdAsync(_stateService.ActiveFileId);
        // Unlike ProjectSelectorController, this lookup does not store the project in the state.
        return attachment?.ProjectId == null ? null : await _projectsClient.GetProjectAsync(attachment.ProjectId);
    }

    /// <summary>
    /// Searches within the code set of the active project when there is one, else everywhere.
    /// </summary>
    public async Task<ObservableCollection<TreeNodeViewModel>> SearchAsync(string phrase)
    {
        var project = await GetActiveProjectAsync();
        // Empty node ids are dropped. A project whose code set has no usable ids still gives an
        // empty array, not null.
        var roots = project?.CodeSet?.Values.Select(t => t.ContentNodeUniqueId).Where(id => !string.IsNullOrEmpty(id)).ToArray();
        var response = await _contentClient.SearchAsync(phrase, rootNodeUniqueIds: roots);
        return new ObservableCollection<TreeNodeViewModel>((response?.Hits ?? new List<SearchHit>())
            .Select(h => ToNode(h.Data, h.Data.Ancestry?.FirstOrDefault() ?? h.Data.UniqueId)));
    }

    /// <summary>
    /// The children of a node are read within its root; the node itself is then shown selected and
    /// expanded as asked.
    /// </summary>
    public async Task<ObservableCollection<TreeNodeViewModel>> GetNodesAsync(TreeNodeViewModel node = null, bool selected = false, bool parentExpanded = false)
    {
        // With no node, the top-level nodes load. A root node passes null as its own id, so its
        // direct children load; a deeper node passes its id within its root. For example, node B
        // under root A asks for (A, B).
        var response = node == null
            ? await _contentClient.GetRootNodesAsync()
            : await _contentClient.GetChildNodesAsync(node.RootUniqueId, node.RootUniqueId == node.UniqueId ? null : node.UniqueId);
        var nodes = new ObservableCollection<TreeNodeViewModel>((response?.Items ?? new List<ContentNode>())
            .Select(n => ToNode(n, node?.RootUniqueId ?? n.UniqueId)));
        if (node != null)
        {
            // These are set after the load, so the node shows selected or expanded only once its
            // children are in hand. They replace its previous flags.
            node.IsSelected = selected;
            node.IsExpanded = parentExpanded;
        }
        return nodes;
    }

    /// <summary>
    /// Both edits do nothing while TreeRoots has no Result yet.
    /// </summary>
    public void RemoveNodeFromTreeRoots(TreeNodeViewModel node) => SearchTree.TreeRoots.Result?.Remove(node);

    public void AddNodeToTreeRoots(TreeNodeViewModel node) => SearchTree.TreeRoots.Result?.Add(node);

    public void PlaceContent(ContentBase content)
    {
        _logger.LogInformation("Placing content {Id} in Revit", content.Id);
        // The content is sent as JSON for Revit to place; nothing is placed here.
        _notificationService.SendNotification(NotificationMessageType.PlaceAnnotation, NotificationPartyType.Revit,
            NotificationPartyType.App, JsonConvert.SerializeObject(content), _stateService.ActiveUser.SytarexUserId);
    }

    public void OpenInWeb(string url)
    {
        Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
    }

    private TreeNodeViewModel ToNode(ContentNode node, string rootUniqueId)
    {
        // The library URL is read from configuration for every node.
        var codesLibraryUrl = _configuration.GetValue<string>(Constants.ConfigValueNames.CodesLibaryURL);
        return new TreeNodeViewModel(this, rootUniqueId, node.UniqueId, new ContentBase
        {
            Id = node.Id, Title = node.Title, Kind = node.Kind, Category = node.Category, Keywords = node.Keywords,
            SummaryComplex = node.SummaryComplex, RawContent = node.CleanedContent,
            // The annotation Revit places is this text, so a node without content places its title.
            FormattedContent = string.IsNullOrEmpty(node.CleanedContent) ? node.Title : node.CleanedContent,
            URL = $"{codesLibraryUrl?.TrimEnd('/')}/{node.UniqueId}"
        });
    }
}
