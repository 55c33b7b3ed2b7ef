// Stand-in for JadShazamAPI's Civertor: string helpers (translation through Lepo.i18n, formatting).
using System.Globalization;

namespace JadShazamAPI
{
    public static class Civertor
    {
        /// <summary>The translation of a language key.</summary>
        public static string String(this string key) => string.IsNullOrEmpty(key) ? key : Lepo.i18n.Translator.String(key);

        /// <summary>string.Format with the current culture; a null format gives "".</summary>
        public static string Format(this string format, params object[] args) =>
            format == null ? "" : string.Format(CultureInfo.CurrentCulture, format, args ?? []);
    }

    public static class Strings
    {
        /// <summary>The translated "device not found" message, or English when no language has the key.</summary>
        public static string DeviceNotFoundError => Translated("error.deviceNotFound", "The selected audio device was not found.");

        private static string Translated(string key, string fallback)
        {
            string text = key.String();
            return string.IsNullOrWhiteSpace(text) || text == key ? fallback : text;
        }
    }
}
