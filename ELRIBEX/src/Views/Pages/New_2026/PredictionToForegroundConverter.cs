/*
 * Chooses a text brush for a prediction value, using the same rules as PredictionToBrushConverter
 * but with the non-background resource keys. Confidence below 30 is success, below 65 is caution,
 * and anything else is critical; for example, 30.0 gives caution. The three English labels map the
 * same way, and anything else, including null, yields neutral.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace ELRIBEX.Views.Pages.New_2026
{
    public class PredictionToForegroundConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is double confidence)
            {
                // NaN fails both comparisons and lands in the critical branch.
                if (confidence < 30)
                {
                    return GetBrush("SystemFillColorSuccessBrush");
                }
                else if (confidence < 65)
                {
                    return GetBrush("SystemFillColorCautionBrush");
                }
                else
                {
                    return GetBrush("SystemFillColorCriticalBrush");
                }
            }
            else if (value is string predictionText)
            {
                switch (predictionText)
                {
                    case "Human Made":
                        return GetBrush("SystemFillColorSuccessBrush");
                    case "Pure AI":
                        return GetBrush("SystemFillColorCriticalBrush");
                    case "Processed AI":
                        return GetBrush("SystemFillColorCautionBrush");
                    default:
                        return GetBrush("SystemFillColorNeutralBrush");
                }
            }
            return GetBrush("SystemFillColorNeutralBrush");
        }

        // Helper to safely get brush from WPF-UI resources
        private static Brush GetBrush(string resourceKey)
        {
            // The resource indexer yields null for a missing key, which matches neither pattern
            // and reaches the fallback.
            if (System.Windows.Application.Current.Resources[resourceKey] is SolidColorBrush brush)
                return brush;

            // Fallback if they link to a Color resource instead of a Brush directly
            if (System.Windows.Application.Current.Resources[resourceKey] is Color color)
                return new SolidColorBrush(color);

            // The fallback is white here, where the background converter falls back to gray.
            return System.Windows.Media.Brushes.White;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // One-way only: Binding.DoNothing leaves the source value untouched.
            return Binding.DoNothing;
        }
    }
}
