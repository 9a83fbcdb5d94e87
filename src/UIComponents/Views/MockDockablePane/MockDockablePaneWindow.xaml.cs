/*
 * Shows the given Tools Panel control inside a test window that is bound to the mock pane view
 * model.
 */
using System.Windows;
using MiteRix.UIComponents.Controls.ToolsPanel;

namespace MiteRix.UIComponents.Views.MockDockablePane;

public partial class MockDockablePaneWindow : Window
{
    public MockDockablePaneWindow(MockDockablePaneWindowViewModel viewModel, ToolsPanel toolsPanel)
    {
        InitializeComponent();
        DataContext = viewModel;
        ToolsPanelHost.Content = toolsPanel;
    }
}
