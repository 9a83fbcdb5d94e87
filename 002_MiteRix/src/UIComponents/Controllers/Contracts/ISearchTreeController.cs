using System.Collections.ObjectModel;
using System.Threading.Tasks;
using MiteRix.Core.Domain;
using MiteRix.Core.Shared.Domain;
using MiteRix.UIComponents.Views.SearchTree;

namespace MiteRix.UIComponents.Controllers.Contracts;

/// <summary>
/// Drives the content search tree window, from search results to placing content and opening links.
/// </summary>
public interface ISearchTreeController
{
    Task<Project> GetActiveProjectAsync();

    Task<ObservableCollection<MiteRix.UIComponents.Views.SearchTree.TreeNodeViewModel>> SearchAsync(string phrase);

    /// <summary>
    /// A null node asks for the top-level nodes; the flags carry the node's selection and expansion
    /// state.
    /// </summary>
    Task<ObservableCollection<MiteRix.UIComponents.Views.SearchTree.TreeNodeViewModel>> GetNodesAsync(MiteRix.UIComponents.Views.SearchTree.TreeNodeViewModel node = null, bool selected = false, bool parentExpanded = false);
    void RemoveNodeFromTreeRoots(MiteRix.UIComponents.Views.SearchTree.TreeNodeViewModel node);
    void AddNodeToTreeRoots(MiteRix.UIComponents.Views.SearchTree.TreeNodeViewModel node);
    
    MiteRix.UIComponents.Views.SearchTree.SearchTreeWindowViewModel SearchTree { get; set; }

    /// <summary>
    /// Places the chosen content into the host document.
    /// </summary>
    void PlaceContent(ContentBase content);
    void OpenInWeb(string url);
}
