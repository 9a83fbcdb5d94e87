/*
 * Shows the search tree window, bound to the search tree view model it receives.
 */
using System.Windows;

namespace MiteRix.UIComponents.Views.SearchTree;

public partial class SearchTreeWindow : Window
{
    public SearchTreeWindow(SearchTreeWindowViewModel viewModel)
    {
        InitializeComponent();
        DataContext = viewModel;
    }
}
