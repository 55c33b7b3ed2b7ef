// Stand-in for Lepo.i18n's localization provider, builder and provider factory.
using System.Globalization;

namespace Lepo.i18n
{
    public interface ILocalizationProvider
    {
        CultureInfo GetCulture();
        void SetCulture(CultureInfo culture);
        /// <summary>The text of the key in the current culture, or null.</summary>
        string Get(string key);
    }

    /// <summary>Holds one key/text set per culture and the culture in use.</summary>
    public class LocalizationProvider(CultureInfo culture, IReadOnlyDictionary<string, IReadOnlyDictionary<string, string>> sets) : ILocalizationProvider
    {
        private volatile CultureInfo culture = culture;

        public CultureInfo GetCulture() => culture;

        public void SetCulture(CultureInfo culture) => this.culture = culture ?? throw new ArgumentNullException(nameof(culture));

        public string Get(string key)
        {
            // An exact culture first, then its parents ("pt-BR" finds "pt", then the invariant set).
            for (CultureInfo c = culture; ; c = c.Parent)
            {
                if (sets.TryGetValue(c.Name, out var set) && set.TryGetValue(key, out string text))
                    return text;
                if (c.Name.Length == 0)
                    return null;
            }
        }
    }

    public static class LocalizationProviderFactory
    {
        private static volatile ILocalizationProvider instance;

        /// <summary>The provider Translator reads, or null before one is set.</summary>
        public static ILocalizationProvider GetInstance() => instance;

        public static void SetInstance(ILocalizationProvider provider) => instance = provider;
    }

    public class LocalizationBuilder
    {
        private readonly Dictionary<string, IReadOnlyDictionary<string, string>> sets = new();
        private CultureInfo culture;

        /// <summary>Adds (or merges into) the key/text set of a culture; the first culture added is the default one.</summary>
        public LocalizationBuilder AddLocalization(CultureInfo culture, IEnumerable<KeyValuePair<string, string>> strings)
        {
            ArgumentNullException.ThrowIfNull(culture);
            var set = sets.TryGetValue(culture.Name, out var old) ? new Dictionary<string, string>(old) : new Dictionary<string, string>();
            foreach (var pair in strings)
                set[pair.Key] = pair.Value;
            sets[culture.Name] = set;
            this.culture ??= culture;
            return this;
        }

        public LocalizationBuilder SetCulture(CultureInfo culture)
        {
            this.culture = culture;
            return this;
        }

        public ILocalizationProvider Build() => new LocalizationProvider(culture ?? CultureInfo.CurrentUICulture, new Dictionary<string, IReadOnlyDictionary<string, string>>(sets));
    }
}
