/*
 * Turns a prediction key from a binding into display text. Three known keys map to translated
 * strings; any other string, including an unrecognised key, passes through unchanged.
 */
using Lepo.i18n;
using System;
using System.Globalization;
using System.Windows.Data;

namespace ELRIBEX.Views.Pages.New_2026
{
    public class KeyToHumanConverter : IValueConverter
    {
        public static string ConvertStr(string value)
        {
            // Matching is exact and case-sensitive, so "Human" falls to the default arm and is
            // returned as is.
            string predictionText = value switch
            {
                "human" => Translator.String("pages.musicdetails.ai.h"),
                "processed_ai" => Translator.String("pages.musicdetails.ai.p"),
                "pure_ai" => Translator.String("pages.musicdetails.ai.a"),
                _ => value,
            };
            return predictionText;
        }
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Values that are not strings, such as null, are handed back untouched.
            if (value is not string predictionText)
                return value;

            return ConvertStr(predictionText);
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }
}
