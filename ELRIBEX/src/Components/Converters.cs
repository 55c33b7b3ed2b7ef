/*
 * Value converters for WPF bindings: one formats a WPF color as an RGB hex string, one turns
 * either a WPF or a System.Drawing color into a WPF Color or Brush depending on the binding's
 * target type, and one turns escaped newline sequences in text into real line breaks.
 */
using System;
using System.Windows.Data;

using System.Windows.Media;
using ELRIBEX.Components.Helpers;

namespace ELRIBEX.Components
{
    // برای تبدیل رنگ به فرمت HEX
    public class ColorToHexConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is Color color)
            {
                // Alpha is dropped and each channel is written as two uppercase hex digits, so
                // R=18, G=52, B=86 gives "#123456" whatever the opacity.
                return $"#{color.R:X2}{color.G:X2}{color.B:X2}";
            }
            // Any value that is not a WPF Color, including null, shows as black rather than
            // failing the binding.
            return "#000000";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The hex converter is one-way only.
            throw new NotSupportedException();
        }
    }

    public class ColorToMediaColorConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType,
                              object parameter, System.Globalization.CultureInfo culture)
        {
            // A System.Drawing.Color goes through the ToMediaColor helper first, so both color
            // types reach the switch below as the same type.
            System.Windows.Media.Color? media =
                value is System.Windows.Media.Color m ? m :
                value is System.Drawing.Color d ? d.ToMediaColor() : (System.Nullable<System.Windows.Media.Color>)null;

            // Null or any other value type gives Transparent instead of throwing.
            if (!media.HasValue)
                return System.Windows.Media.Colors.Transparent;

            // Handle requested target type
            return targetType == typeof(System.Windows.Media.Color)
                   ? media.Value
                   : targetType == typeof(System.Windows.Media.Brush)
                   ? media.Value.ToBrush()
                   : System.Windows.Media.Colors.Transparent;
        }

        public object ConvertBack(object value, Type targetType,
                                  object parameter, System.Globalization.CultureInfo culture)
            => throw new NotSupportedException();
    }

    // برای تبدیل \n به رشته واقعی در متن
    public class NewlineConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null value passes through as null, so the binding shows nothing rather than an
            // empty string.
            if (value == null)
                return null;

            // Only the two-character sequence backslash plus n is replaced, so "a\\nb" stored as
            // text becomes two lines, "a" and "b".
            return value.ToString().Replace("\\n", "\n");
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The reverse direction is a pass-through: real line breaks are not turned back into
            // the escaped sequence.
            return value;
        }
    }
}
