using JadShazamAPI.Components.New;
using ELRIBEX.Components.Scripts;
using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;

namespace ELRIBEX.Components
{
    public class SimpleHtmlToInlineConverter : IValueConverter
    {
        // Match tags (open or close) including simple tags like <b>, </b>, <i>, <em>, etc.
        private static readonly Regex TokenRegex = new Regex(@"(</?[^>]+>)", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var span = new Span();
            // An empty Span rather than null, so a bound TextBlock always gets inlines to show.
            if (value is not string s || string.IsNullOrWhiteSpace(s))
                return span;

            // Track simple formatting states from tags
            bool bold = false;
            bool italic = false;

            // Split with a capturing group keeps the tags as their own items between the text
            // pieces; empty strings appear where two tags are adjacent or the input starts or ends
            // with one.
            var parts = TokenRegex.Split(s);
            foreach (var part in parts)
            {
                if (string.IsNullOrEmpty(part)) continue;

                // Any piece starting with "<" is treated as a tag, so a literal "<" in text must
                // be written as an entity to be shown.
                if (part.StartsWith("<"))
                {
                    // It's a tag
                    var tag = part.ToLower();
                    // Tags are compared exactly after lowercasing, so a tag with attributes or
                    // spaces such as "<b class=x>" is ignored. Nesting is not counted:
                    // "<b><b>x</b>y" leaves "y" plain.
                    if (tag == "<i>" || tag == "<em>")
                    {
                        italic = true;
                    }
                    else if (tag == "</i>" || tag == "</em>")
                    {
                        italic = false;
                    }
                    else if (tag == "<b>" || tag == "<strong>")
                    {
                        bold = true;
                    }
                    else if (tag == "</b>" || tag == "</strong>")
                    {
                        bold = false;
                    }
                    else if (tag.StartsWith("<br"))
                    {
                        span.Inlines.Add(new LineBreak());
                    }
                    // ignore other tags
                }
                else
                {
                    // It's text content: decode HTML entities
                    var decoded = WebUtility.HtmlDecode(part);
                    var run = new Run(decoded);
                    if (bold) run.FontWeight = FontWeights.Bold;
                    if (italic) run.FontStyle = FontStyles.Italic;
                    span.Inlines.Add(run);
                }
            }

            return span;
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }

    public class TimeToCurrrentCultureConverter : IValueConverter
    {
        private static string DateToString(DateTime dateTime)
        {
            // Month names follow the current UI culture, not the binding's culture argument;
            // 2024-03-05 gives "5 March 2024" in en-US.
            return dateTime.ToString("d MMMM yyyy", CultureInfo.CurrentCulture);
        }
        private static string DateToString(string str)
        {
            if (string.IsNullOrEmpty(str)) { return string.Empty; }

            try
            {
                // Parsing uses the current culture, so "03/05/2024" is 3 May or 5 March depending
                // on the user's settings; unparsable text is returned unchanged.
                if (DateTime.TryParse(str, out var date))
                {
                    return DateToString(date);
                }
            }
            catch (Exception)
            {

            }

            // fallback by returning the input if parsing fails
            return str;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is DateTime dateTime) { return DateToString(dateTime); }
            if (value is string str) { return DateToString(str); }
            return string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// This is used on PreviewDurations to show minues and seconds, not hours
    /// </summary>
    public class DurationConverter : IValueConverter
    {
        /// <summary>
        /// Converts the value to a maximum of 2 digits minutes and seconds (e.g. 12:34)
        /// </summary>
        /// <param name="value">Expects a DateTime or TimeSpan</param>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A DateTime shows only its minutes and seconds of the time of day; hours are dropped.
            if (value is DateTime date)
            {
                // Without an escaped colon, the culture's time separator is used, which may differ
                // from ":" in the TimeSpan branch.
                return date.ToString("mm:ss");
            }
            if (value is string datestr && DateTime.TryParse(datestr, out var date2))
            {
                return date2.ToString("mm:ss");
            }

            if (value is TimeSpan timespan)
            {
                // Hours are dropped here too: 1:02:03 shows as "02:03". Minutes are always two
                // digits.
                return timespan.ToString(@"mm\:ss");
            }
            if (value is string timespanstr && TimeSpan.TryParse(timespanstr, out var timespan2))
            {
                return timespan2.ToString(@"mm\:ss");
            }

            return string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    public class ValueToVisibilityConverter : IValueConverter
    {
        public interface IValueToVisibilityValue
        {
            /// <summary>
            /// Decides what the converter does with the value.
            /// </summary>
            /// <returns>Whether it should be visible</returns>
            [Pure]
            bool ShouldBeVisible();
        }

        /// <summary>
        /// static method for inner conversion to centralize what types we support converting
        /// </summary>
        private static object innerConvert(object? value)
        {
            // Hidden, not Collapsed, keeps the element's layout space reserved while it is not
            // shown.
            if (value == null)
            {
                //if this is null, its not visible
                return Visibility.Hidden;
            }

            //boolean values determine visibility
            if (value is bool b)
            {
                return b.VisibleIfTrue(Visibility.Hidden);
            }

            //empty strings are not visible
            if (value is string str)
            {
                return string.IsNullOrEmpty(str).VisibleIfFalse(Visibility.Hidden);
            }

            //int values are visible if they are greater than 0
            if (value is int num)
            {
                return (num > 0).VisibleIfTrue(Visibility.Hidden);
            }

            //check for interface for custom logic
            if (value is IValueToVisibilityValue customLogic)
            {
                return customLogic.ShouldBeVisible().VisibleIfTrue(Visibility.Hidden);
            }

            // Must stay before the IEnumerable<object> check: an identifier list is visible only
            // when at least one identifier is not empty, so a list holding only empty ids stays
            // hidden instead of counting as non-empty.
            if (value is IEnumerable<Identifier> identifiers)
            {
                return (!identifiers.Any(x => !x.IsIdEmpty())).VisibleIfFalse(Visibility.Hidden);
            }

            // Matches reference-type element collections through covariance; a List<int> is not an
            // IEnumerable<object> and falls through to the final check, which makes it always
            // visible.
            if (value is IEnumerable<object> objects)
            {
                return objects.Any() ? Visibility.Visible : Visibility.Hidden;
            }

            if (value is FrameworkElement || value is Control)
            {
                return Visibility.Visible;
            }

            return value != null ? Visibility.Visible : Visibility.Hidden;
        }

        public object Convert(object? value, Type targetType, object parameter, CultureInfo culture)
        {
            // set the value inside
            var innerValue = innerConvert(value);

            // we want to invert the value
            bool invert;
            if (parameter is string param)
            {
                // Either "invert" in any letter case or "!" flips the result; every other
                // parameter, or none, leaves it as computed.
                invert = param.Equals("invert", StringComparison.OrdinalIgnoreCase) || param == "!";
            }
            else
            {
                invert = false;
            }

            //if it is visibility, return the inner value
            if (innerValue is Visibility visibilityValue)
            {
                // Inverting maps anything other than Visible to Visible and Visible to Hidden, so
                // Collapsed never comes out of an inverted result.
                return invert ? visibilityValue == Visibility.Visible ? Visibility.Hidden : Visibility.Visible : visibilityValue;
            }

            return innerValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

}
