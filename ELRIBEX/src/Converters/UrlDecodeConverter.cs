using System;
using System.Windows.Data;
namespace ELRIBEX.Converters
{
    using System;
    using System.Globalization;
    using System.Windows.Data;

    /// <summary>
    /// A UrlDecodeConverter converts url encoded URLs to UTF-8 by replacing hex characters (%20 is space)
    /// </summary>
    public class UrlDecodeConverter : IValueConverter
    {
        /// <summary>
        /// Converts a url encoded string into UTF-8
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Anything that is not a string, including null, is passed back unchanged.
            var s = value as string;
            if (s == null)
                return value;

            // Decodes percent-escapes, so "a%20b" becomes "a b". A '+' is left as it is and is not
            // turned into a space.
            return Uri.UnescapeDataString(s);
        }

        /// <summary>
        /// Not supported
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // One-way binding only. Any two-way binding that writes back will throw.
            throw new NotSupportedException("UrlDecodeConverter only supports One-Way binding.");
        }
    }

}
