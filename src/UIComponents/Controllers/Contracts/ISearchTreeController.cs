/*
 * Backs the search tree window: it searches by phrase or loads nodes as TreeNodeViewModel
 * collections, adds and removes tree roots, holds the window view model, and places content or
 * opens a URL in the web.
 */
using MiteRix.Core.Domain;
using MiteRix.Core.Shared.Domain;
using MiteRix.UIComponents.Views.SearchTree;
using System.Collections.ObjectModel;

namespace MiteRix.UIComponents.Controllers.Contracts;
public interface ISearchTreeController
{
    Task<Project> GetActiveProjectAsync();
    Task<ObservableCollection<TreeNodeViewModel>> SearchAsync(string phrase);
    Task<ObservableCollection<TreeNodeViewModel>> GetNodesAsync(TreeNodeViewModel node = null, bool selected = false, bool parentExpanded = false);
    void RemoveNodeFromTreeRoots(TreeNodeViewModel node);
    void AddNodeToTreeRoots(TreeNodeViewModel node);
    SearchTreeWindowViewModel SearchTree {get;set;}
    void PlaceContent(ContentBase content);
    void OpenInWeb(string url);

}
