// Stand-in for Lepo.i18n's static Translator: looks keys up in the current localization provider.
using System.Globalization;

namespace Lepo.i18n
{
    public static class Translator
    {
        /// <summary>The translation of the key in the current culture, or the key itself when there is none.</summary>
        public static string String(string key) => String(key, key);

        /// <summary>The translation of the key, or the fallback (unformatted) when there is none.</summary>
        public static string String(string key, string fallback)
        {
            if (string.IsNullOrEmpty(key))
                return fallback;
            return LocalizationProviderFactory.GetInstance()?.Get(key) ?? fallback;
        }

        /// <summary>The translation used as a composite format for the arguments; kept unformatted if it does not fit them.</summary>
        public static string Prepare(string key, params object[] args) => Format(String(key), args);

        /// <summary>The singular text when count is 1, else the plural one, with the count put in its {0}.</summary>
        public static string PluralFormat(string singularKey, string pluralKey, int count)
            => Format(String(count == 1 ? singularKey : pluralKey), count);

        private static string Format(string text, params object[] args)
        {
            try
            {
                return string.Format(LocalizationProviderFactory.GetInstance()?.GetCulture() ?? CultureInfo.CurrentCulture, text, args);
            }
            catch (FormatException)
            {
                return text;
            }
        }
    }
}
