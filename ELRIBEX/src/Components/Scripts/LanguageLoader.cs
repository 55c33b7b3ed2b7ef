/*
 * Describes the supported UI languages and loads the matching embedded YAML string table into the
 * WPF localizer. The current language is read back from the localizer's culture, or else the UI
 * culture. Any culture without a supported two-letter code maps to the first entry, English. At
 * startup the language from settings is tried, then English, and an exception is thrown if neither
 * loads.
 */
using GarmeTo;
using Lepo.i18n;
using Lepo.i18n.Wpf;
using Lepo.i18n.Yaml;
using ELRIBEX.Components.Data;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace ELRIBEX.Components.Scripts
{
    public static class LanguageLoader
    {
        /// <summary>
        /// Wraps a language code, "en" when built with no arguments.
        /// </summary>
        public class LanguageInfoBase(string language)
        {
            public LanguageInfoBase() : this("en")
            {
            }

            public string LanguageText => ToString();

            public string LanguageCode { get; set; } = language;

            public CultureInfo GetCultureInfo() => CultureInfo.GetCultureInfo(LanguageCode);
            public Language GetLanguage() => new(LanguageCode);

            /// <summary>
            /// Shows the culture's own name title-cased, so a lowercase native name such as
            /// "deutsch" becomes "Deutsch". An unknown code makes CultureInfo.GetCultureInfo throw.
            /// </summary>
            public override string ToString()
            {
                CultureInfo cultureInfo = GetCultureInfo();
                return cultureInfo.TextInfo.ToTitleCase(cultureInfo.NativeName.ToLower());
            }

            /// <summary>
            /// Only Language instances can compare equal, by a case-sensitive match of their codes.
            /// </summary>
            public override bool Equals(object? obj)
            {
                if (obj is null)
                    return false;

                if (obj is not Language other)
                    return false;

                return LanguageCode == other.LanguageCode;
            }

            public override int GetHashCode()
            {
                return HashCode.Combine(LanguageCode);
            }
        }

        public class Language(string language) : LanguageInfoBase(language)
        {
            public Language() : this("en")
            {
            }

            public Language(string language, bool IsHumanTranslation) : this(language)
            {
                this.IsHumanTranslation = IsHumanTranslation;
            }

            public bool IsHumanTranslation { get; set; } = true;
        }

        /// <summary>
        /// Order matters: index 0 is the fallback language, and CurrentLanguageIndex reports
        /// positions in this array.
        /// </summary>
        public static readonly Language[] supportedLangs =
        [
            new("en"),
            new("tr"),
            new("de"),
            new("ru"),
            new("it"),
            new("fr"),
            new("pt")
        ];

        public static Language CurrentLanguage {
            get {
                var culture = LocalizationProviderFactory.GetInstance()?.GetCulture() ?? CultureInfo.CurrentUICulture;
                // A culture such as "de-DE" matches through its two-letter name "de". A culture
                // like "ja" has no entry and falls back to English.
                return supportedLangs.FirstOrDefault(x=>x.LanguageCode == culture.TwoLetterISOLanguageName) ?? supportedLangs[0];
            }
        }

        /// <summary>
        /// CurrentLanguage always returns an element of the array. The codes are unique, so the
        /// Equals-based search always finds it.
        /// </summary>
        public static int CurrentLanguageIndex => Array.IndexOf(supportedLangs, CurrentLanguage);

        /// <summary>
        /// The stored language may be a full culture name. It is reduced to its two-letter code
        /// before lookup, and an unrecognised culture name makes GetCultureInfo throw here.
        /// </summary>
        public static void LoadInitial()
        {
            Settings settings = Settings.Instance;

            CultureInfo defaultCultureInfo = CultureInfo.GetCultureInfo("en");

            if (!string.IsNullOrEmpty(settings?.Language))
                defaultCultureInfo = CultureInfo.GetCultureInfo(settings.Language);

            if (LoadLanguage(defaultCultureInfo.TwoLetterISOLanguageName))
                return;

            if (LoadLanguage("en"))
                return;

            throw new Exception("Invalid Language");
        }

        public static bool LoadLanguage(Language language) {
            return LoadLanguage(language.LanguageCode);
        }

        public static bool LoadLanguage(string languageCode)
        {
            Language? lang = supportedLangs.FirstOrDefault(x => x.LanguageCode == languageCode);
            
            // Only codes in supportedLangs are accepted, because each needs an embedded resource
            // named ELRIBEX.lang.<code>.yaml.
            if (string.IsNullOrEmpty(languageCode) || lang is null)
                return false;

            CultureInfo culture = lang.GetCultureInfo();

            // Registers a YAML-backed string localizer built from the embedded resource for this
            // code, then switches the localization culture to it.
            System.Windows.Application.Current.UseStringLocalizer(
                builder => builder.FromYaml(
                    Assembly.GetExecutingAssembly(),
                    $"ELRIBEX.lang.{lang.LanguageCode}.yaml"
                    , culture
                   )
            ).SetLocalizationCulture(culture);

            return true;
        }
    }
}
