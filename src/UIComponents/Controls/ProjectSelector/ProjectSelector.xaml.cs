/*
 * Hosts the project picker view: the constructor makes the given view model both the DataContext
 * and the exposed ViewModel, and opening the combo box drop-down asks that view model to reload
 * the project list.
 */
using System.Windows.Controls;

namespace MiteRix.UIComponents.Controls.ProjectSelector
{
    /// <summary>
    /// Interaction logic for ProjectSelector.xaml
    /// </summary>
    public partial class ProjectSelector : UserControl
    {
        public ProjectSelectorViewModel ViewModel { get; }

        public ProjectSelector(ProjectSelectorViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
            ViewModel = viewModel;
        }

        private void ComboBox_DropDownOpened(object sender, EventArgs e)
        {
            if (DataContext is ProjectSelectorViewModel vm)
            {
                vm.RefreshProjects();
            }
        }
    }
}
