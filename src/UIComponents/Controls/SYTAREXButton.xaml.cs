/*
 * Code-behind for a user control whose only logic is loading its markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace MiteRix.UIComponents.Controls
{
    public partial class SYTAREXButton : UserControl
    {
        public SYTAREXButton()
        {
            InitializeComponent();
        }
    }
}
