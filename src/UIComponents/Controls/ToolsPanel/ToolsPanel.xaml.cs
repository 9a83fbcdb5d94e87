/*
 * Panel view that takes its view model and two already built child controls from the container and
 * places them in two content hosts declared in the markup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Ink;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using MiteRix.UIComponents.Controls.CodeElementBrowser;
using MiteRix.UIComponents.Controls.ProjectSelector;

namespace MiteRix.UIComponents.Controls.ToolsPanel {
    /// <summary>
    /// Interaction logic for ToolsPanel.xaml
    /// </summary>
    public partial class ToolsPanel : UserControl {
        public ToolsPanel(
            ToolsPanelViewModel viewModel,
            ProjectSelector.ProjectSelector projectSelectorControl,
            CodeElementBrowser.CodeElementBrowser codeElementBrowserControl
        ) {
            InitializeComponent();
            
            DataContext = viewModel;

            // Set content for the hosted controls 
            ProjectSelectorHost.Content = projectSelectorControl;
            // The browser sets its own DataContext to its view model in its constructor, so it
            // doesn't inherit the panel's.
            CodeBrowserHost.Content = codeElementBrowserControl;
        }
    }
}
