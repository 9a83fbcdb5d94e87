/*
 * One-way converters that turn a binding value into Visibility. Both throw NotSupportedException
 * from ConvertBack, so they suit only one-way bindings.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace MiteRix.UIComponents.Converters
{
    public class InverseBooleanToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool b)
            {
                return b ? Visibility.Collapsed : Visibility.Visible;
            }
            // Any non-bool value, including null, collapses the element, the same result as true.
            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    public class NullToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool isNull = value == null;
            // Only a parameter whose text equals Inverse, in any letter case, flips the mapping.
            // For example, null with "inverse" gives Visible, and null with no parameter gives
            // Collapsed.
            bool inverse = parameter?.ToString()?.Equals("Inverse", StringComparison.OrdinalIgnoreCase) == true;

            if (inverse)
            {
                return isNull ? Visibility.Visible : Visibility.Collapsed;
            }

            return isNull ? Visibility.Collapsed : Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
