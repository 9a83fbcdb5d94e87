/*
 * An attached property that focuses an element when it turns true, letting a view model move focus
 * through a binding. Setting it to false does nothing to focus.
 */
using System.Windows;

namespace MiteRix.UIComponents.Extensions;

public static class FocusExtension
{
  /// <summary>
  /// Registered under the name IsEditing, so XAML writes it as FocusExtension.IsEditing, matching
  /// the GetIsEditing and SetIsEditing accessors, while code refers to the field IsFocusedProperty.
  /// </summary>
  public static readonly DependencyProperty IsFocusedProperty =
      DependencyProperty.RegisterAttached("IsEditing", typeof(bool), typeof(FocusExtension), new UIPropertyMetadata(false, OnIsFocusedPropertyChanged));

  public static bool GetIsEditing(DependencyObject obj)
  {
    return (bool)obj.GetValue(IsFocusedProperty);
  }

  public static void SetIsEditing(DependencyObject obj, bool value)
  {
    obj.SetValue(IsFocusedProperty, value);
  }

  private static void OnIsFocusedPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
  {
    // The cast throws if the property is set on a DependencyObject that is not a UIElement.
    var uie = (UIElement)d;
    // The callback runs only when the value changes, so setting true while it is already true does
    // not focus the element again.
    if ((bool)e.NewValue)
    {
      uie.Focus();
    }
  }
}
