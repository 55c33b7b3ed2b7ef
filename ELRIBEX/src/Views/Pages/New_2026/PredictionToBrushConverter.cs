/*
 * Maps an AI-prediction value to a background brush from the application resources. A double
 * confidence is banded: below 30 is success, 30 up to but not including 65 is caution, and 65 and
 * above is critical. For example, 64.9 gives caution and 65 gives critical. Exact English labels
 * map to the same three colours, and any other string or type maps to neutral.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace ELRIBEX.Views.Pages.New_2026
{
    public class PredictionToBrushConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only a boxed double matches; an int or float confidence falls through to the neutral
            // brush.
            if (value is double confidence)
            {
                if (confidence < 30)
                {
                    return GetBrush("SystemFillColorSuccessBackgroundBrush");
                }
                else if (confidence < 65)
                {
                    return GetBrush("SystemFillColorCautionBackgroundBrush");
                }
                else
                {
                    return GetBrush("SystemFillColorCriticalBackgroundBrush");
                }
            }
            else if (value is string predictionText)
            {
                // These labels differ from the raw keys that KeyToHumanConverter accepts, so only
                // text exactly equal to one of them gets a coloured brush.
                switch (predictionText)
                {
                    case "Human Made":
                        return GetBrush("SystemFillColorSuccessBackgroundBrush");
                    case "Pure AI":
                        return GetBrush("SystemFillColorCriticalBackgroundBrush");
                    case "Processed AI":
                        return GetBrush("SystemFillColorCautionBackgroundBrush");
                    default:
                        return GetBrush("SystemFillColorNeutralBackgroundBrush");
                }
            }
            return GetBrush("SystemFillColorNeutralBackgroundBrush");
        }
        /// <summary>
        /// Reads Application.Current.Resources by key. A Color resource is wrapped in a new brush,
        /// while a missing key or any other type gives gray.
        /// </summary>
        private static Brush GetBrush(string resourceKey)
        {
            if (System.Windows.Application.Current.Resources[resourceKey] is SolidColorBrush brush)
                return brush;

            // Fallback if they link to a Color resource instead of a Brush directly
            if (System.Windows.Application.Current.Resources[resourceKey] is Color color)
                return new SolidColorBrush(color);

            return System.Windows.Media.Brushes.Gray;
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // One-way only: Binding.DoNothing leaves the source value untouched.
            return Binding.DoNothing;
        }
    }
}
