/*
 * Code-behind for a list of code elements that starts a copy drag once the left button moves past
 * the system drag threshold. A press records the start point, and a later move with the button
 * held finds the list item under the pointer by walking up the visual tree. It then drags that
 * item's view model and afterwards asks the browser view model to insert the element.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace MiteRix.UIComponents.Controls.CodeElementBrowser;

public partial class CodeElementBrowser : UserControl {
    CodeElementBrowserViewModel _viewModel;

    /// <summary>
    /// Recorded on every left press in the list and compared with later move positions to tell a
    /// click from a drag.
    /// </summary>
    private Point _dragStartPoint;

    public CodeElementBrowser(CodeElementBrowserViewModel viewModel) {
        InitializeComponent();
        _viewModel = viewModel;
        DataContext = _viewModel;
    }

    private void CodeElementListBox_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e) {
        _dragStartPoint = e.GetPosition(null);
    }

    private void CodeElementListBox_MouseMove(object sender, System.Windows.Input.MouseEventArgs e) {
        if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed) {
            Point mousePosition = e.GetPosition(null);
            Vector diff = _dragStartPoint - mousePosition;

            // A drag starts only when either axis moves more than the system minimum, so small
            // jitter during a click does nothing.
            if (Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance ||
                Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance) {
                // Find the ListBoxItem that is under the drag start point (hit test)
                var listBox = sender as ListBox;
                var listBoxItem = GetListBoxItemUnderMouse(listBox, e.GetPosition(listBox));
                if (listBoxItem != null) {
                    var itemViewModel = listBoxItem.DataContext as CodeElementItemViewModel;
                    if (itemViewModel != null) {
                        // Start drag operation
                        DragDrop.DoDragDrop(listBoxItem, itemViewModel, System.Windows.DragDropEffects.Copy);
                        // DoDragDrop blocks until the drag ends, so this call runs after the drag
                        // whatever its outcome, because the returned effect is not checked.
                        _viewModel.InsertDocument(itemViewModel);
                    }
                }
            }
        }
    }

    private ListBoxItem GetListBoxItemUnderMouse(ListBox listBox, Point position) {
        var element = listBox.InputHitTest(position) as DependencyObject;
        // The hit element is usually a part inside the item template, so parents are walked until
        // a ListBoxItem is reached; a hit outside every item ends at null.
        while (element != null && !(element is ListBoxItem)) {
            element = System.Windows.Media.VisualTreeHelper.GetParent(element);
        }
        return element as ListBoxItem;
    }
}
