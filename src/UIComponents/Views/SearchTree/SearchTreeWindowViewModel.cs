/*
 * Drives the search tree window. The text box binds to SearchText, the tree binds to TreeRoots,
 * and SearchCommand swaps TreeRoots for a new wrapped load, so the view follows whichever load is
 * current.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using MiteRix.UIComponents.Controllers.Contracts;
using MiteRix.UIComponents.Utils.MVVM;

namespace MiteRix.UIComponents.Views.SearchTree;

/// <summary>
/// Shows the content roots at start; a search replaces them with its hits, and an empty search
/// brings the roots back.
/// </summary>
public class SearchTreeWindowViewModel : BaseMVVM
{
    private readonly ISearchTreeController _controller;
    private NotifyTaskCompletion<ObservableCollection<TreeNodeViewModel>> _treeRoots;
    private string _searchText;

    public SearchTreeWindowViewModel(ISearchTreeController searchTreeController)
    {
        _controller = searchTreeController;
        // The controller gets its reference to this view model before the first load is started.
        _controller.SearchTree = this;
        TreeRoots = new(_controller.GetNodesAsync());
    }

    public NotifyTaskCompletion<ObservableCollection<TreeNodeViewModel>> TreeRoots
    {
        get => _treeRoots;
        set => SetProperty(ref _treeRoots, value);
    }

    public string SearchText
    {
        get => _searchText;
        set => SetProperty(ref _searchText, value);
    }

    /// <summary>
    /// Whitespace-only text counts as empty, so "  " reloads the roots while "wall" runs
    /// SearchAsync("wall"); the text is passed untrimmed.
    /// </summary>
    public ICommand SearchCommand => new CommandHandler(
        () => TreeRoots = new(string.IsNullOrWhiteSpace(SearchText) ? _controller.GetNodesAsync() : _controller.SearchAsync(SearchText)),
        () => true);
}
