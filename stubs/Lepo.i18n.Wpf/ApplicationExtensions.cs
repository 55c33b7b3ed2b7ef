// Stand-in for Lepo.i18n.Wpf: installs the built localization as the one Translator reads.
using System.Globalization;
using System.Windows;

namespace Lepo.i18n.Wpf
{
    public static class ApplicationExtensions
    {
        /// <summary>Builds the localization the configure action describes and makes it the current provider.</summary>
        public static Application UseStringLocalizer(this Application application, Action<LocalizationBuilder> configure)
        {
            var builder = new LocalizationBuilder();
            configure?.Invoke(builder);
            LocalizationProviderFactory.SetInstance(builder.Build());
            return application;
        }

        /// <summary>Makes the culture the one the current provider translates into.</summary>
        public static Application SetLocalizationCulture(this Application application, CultureInfo culture)
        {
            var provider = LocalizationProviderFactory.GetInstance()
                ?? throw new InvalidOperationException("UseStringLocalizer must be called first.");
            provider.SetCulture(culture);
            return application;
        }
    }
}
