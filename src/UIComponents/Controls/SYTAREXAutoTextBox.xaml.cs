/*
 * Forwards the control's focus and list events to its view model: gaining text box focus sets
 * IsEditing true, losing it sets IsEditing false, and selecting a list item sets UserJustSelected,
 * which the view model's IsEditing setter checks.
 */
using System.Windows;
using System.Windows.Controls;

namespace MiteRix.UIComponents.Controls
{
    public partial class SYTAREXAutoTextBox : UserControl
    {
        private SYTAREXAutoTextBoxViewModel _vm;
        public SYTAREXAutoTextBox(SYTAREXAutoTextBoxViewModel vm)
        {
            InitializeComponent();
            _vm = vm;
            DataContext = vm;
        }


        private void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            _vm.IsEditing = true;            
        }

        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            _vm.IsEditing = false;
        }

        private void ListBoxItem_Selected(object sender, RoutedEventArgs e)
        {
            _vm.UserJustSelected = true;
        }
    }
}
