// Stand-in for Lepo.i18n.Yaml: reads an embedded YAML resource of key/text pairs with YamlDotNet.
using System.Globalization;
using System.Reflection;
using YamlDotNet.Serialization;

namespace Lepo.i18n.Yaml
{
    public static class YamlLocalizationBuilderExtensions
    {
        /// <summary>
        /// Adds the strings of the embedded YAML resource for the culture. Nested maps give dotted keys
        /// ("a: {b: x}" is "a.b"). A missing resource throws.
        /// </summary>
        public static LocalizationBuilder FromYaml(this LocalizationBuilder builder, Assembly assembly, string resourceName, CultureInfo culture)
        {
            using Stream stream = assembly.GetManifestResourceStream(resourceName)
                ?? throw new FileNotFoundException($"Embedded resource '{resourceName}' not found in {assembly.GetName().Name}.");
            using var reader = new StreamReader(stream);
            return builder.AddLocalization(culture, Parse(reader.ReadToEnd()));
        }

        public static Dictionary<string, string> Parse(string yaml)
        {
            var result = new Dictionary<string, string>();
            Flatten(new DeserializerBuilder().Build().Deserialize<object>(yaml), "", result);
            return result;
        }

        private static void Flatten(object node, string prefix, Dictionary<string, string> result)
        {
            if (node is IDictionary<object, object> map)
            {
                foreach (var pair in map)
                    Flatten(pair.Value, prefix.Length == 0 ? pair.Key.ToString() : prefix + "." + pair.Key, result);
            }
            else if (node != null && prefix.Length > 0)
            {
                result[prefix] = node.ToString();
            }
        }
    }
}
