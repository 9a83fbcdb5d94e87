/*
 * Shows the About window, bound to the view model it is given.
 */
using System.Windows;

namespace MiteRix.UIComponents.Views.About;

public partial class AboutWindow : Window
{
    public AboutWindow(AboutWindowViewModel viewModel)
    {
        InitializeComponent();
        DataContext = viewModel;
    }
}
