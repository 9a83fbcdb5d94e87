/*
 * Ties each content node to the search tree controller. The tree's expander and selection bind to
 * IsExpanded and IsSelected, the first expansion asks the controller for the children, and the two
 * commands hand the node's content or its URL to the controller for placing or opening.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using MiteRix.Core.Shared.Domain;
using MiteRix.UIComponents.Controllers.Contracts;
using MiteRix.UIComponents.Utils.MVVM;

namespace MiteRix.UIComponents.Views.SearchTree;

/// <summary>
/// One content node. Its children load the first time it is expanded; until then a placeholder
/// child lets the tree show the expander.
/// </summary>
public class TreeNodeViewModel : BaseMVVM
{
    private readonly ISearchTreeController _controller;
    private bool _childrenLoaded;
    private bool _isExpanded;
    private bool _isSelected;

    public TreeNodeViewModel(ISearchTreeController controller, string rootUniqueId, string uniqueId, ContentBase content)
    {
        _controller = controller;
        RootUniqueId = rootUniqueId;
        UniqueId = uniqueId;
        Content = content;
        Children = new ObservableCollection<TreeNodeViewModel> { new TreeNodeViewModel() };
    }

    /// <summary>
    /// Builds the placeholder: it has no controller, ids or Children, so expanding it loads nothing
    /// and its commands report CanExecute false.
    /// </summary>
    private TreeNodeViewModel()
    {
        Content = new ContentBase { Title = "Loading..." };
    }

    public string RootUniqueId { get; }
    public string UniqueId { get; }
    public ContentBase Content { get; }
    public string Title => Content.Title;
    public ObservableCollection<TreeNodeViewModel> Children { get; }

    public bool IsSelected
    {
        get => _isSelected;
        set => SetProperty(ref _isSelected, value);
    }

    public bool IsExpanded
    {
        get => _isExpanded;
        set
        {
            SetProperty(ref _isExpanded, value);
            // The null check stops the placeholder from loading.
            if (value && !_childrenLoaded && _controller != null)
            {
                _ = LoadChildrenAsync();
            }
        }
    }

    public async Task LoadChildrenAsync()
    {
        // Set before the await, so collapsing and expanding again while the first load runs starts
        // no second load; if that load fails, the flag stays set and the placeholder remains.
        _childrenLoaded = true;
        var children = await _controller.GetNodesAsync(this, IsSelected, true);
        // Clearing waits until the children have arrived, so the expander shows "Loading..." until
        // then.
        Children.Clear();
        foreach (var child in children)
        {
            Children.Add(child);
        }
    }

    /// <summary>
    /// A new command is built on each read; only the placeholder, whose controller is null, reports
    /// CanExecute false.
    /// </summary>
    public ICommand PlaceCommand => new CommandHandler(() => _controller.PlaceContent(Content), () => _controller != null);

    public ICommand OpenInWebCommand => new CommandHandler(() => _controller.OpenInWeb(Content.URL), () => _controller != null);
}
