/*
 * Display converters for bindings. Two map an attachment commit status to a colour, one as a bare
 * Color and one as a new SolidColorBrush, and a multi-value converter upper-cases text while a
 * flag is true. Each is one-way and throws NotSupportedException from ConvertBack.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using MiteRix.Core.Domain;

namespace MiteRix.UIComponents.Utils.Converters
{
    public class StatusToColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is AttachmentCommitStatus status)
            {
                return status switch
                {
                    AttachmentCommitStatus.PENDING => Colors.Orange,
                    AttachmentCommitStatus.ACCEPTED => Colors.Green,
                    AttachmentCommitStatus.REJECTED => Colors.Red,
                    _ => Colors.Gray
                };
            }
            // Any value that is not a status, including null, gets the same gray as an unlisted
            // status.
            return Colors.Gray;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    public class StatusToBackgroundConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is AttachmentCommitStatus status)
            {
                return status switch
                {
                    AttachmentCommitStatus.PENDING => new SolidColorBrush(Colors.Orange),
                    AttachmentCommitStatus.ACCEPTED => new SolidColorBrush(Colors.Green),
                    AttachmentCommitStatus.REJECTED => new SolidColorBrush(Colors.Red),
                    _ => new SolidColorBrush(Colors.LightGray)
                };
            }
            // A new brush is created on each call, so no brush instance is shared between bound
            // elements.
            return new SolidColorBrush(Colors.LightGray);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    public class UppercaseWhenTrueConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // A missing or null first value becomes empty text, and any other value becomes its
            // ToString result.
            var text = values is { Length: > 0 }
                ? values[0]?.ToString() ?? string.Empty
                : string.Empty;

            // Only a bool true in the second slot upper-cases the text. For example, ["ab", true]
            // gives AB, while ["ab", "true"] or a single value gives ab.
            var isCapsLockOn = values is { Length: > 1 } && values[1] is bool b && b;

            // ToUpperInvariant ignores the culture argument, so the same text gives the same
            // result under every UI culture.
            return isCapsLockOn ? text.ToUpperInvariant() : text;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
