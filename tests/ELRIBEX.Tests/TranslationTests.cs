/*
 * Checks the YAML language files against the source code. Every literal key passed to a Translator
 * call or to .String() must exist in each language. Every key built by concatenation must have at
 * least one key with that prefix. Each language must hold exactly the English key set and keep the
 * English placeholders. The repository root is found by walking up from the test output folder,
 * and one regex scans every .cs file under ELRIBEX/src.
 */
using System.Text.RegularExpressions;
using Lepo.i18n.Yaml;
using Xunit;

namespace ELRIBEX.Tests;

public class TranslationTests
{
    /// <summary>
    /// Each code needs an ELRIBEX/lang/&lt;code&gt;.yaml file.
    /// </summary>
    private static readonly string[] Languages = ["en", "tr", "de", "ru", "it", "fr", "pt"];

    [Fact]
    public void EveryKeyTheCodeUsesIsInEveryLanguageFile()
    {
        string root = AppContext.BaseDirectory;
        // GetDirectoryName returns null at the file-system root, so a missing solution file throws
        // instead of looping forever.
        while (!File.Exists(Path.Combine(root, "ELRIBEX.slnx")))
            root = Path.GetDirectoryName(root) ?? throw new DirectoryNotFoundException("ELRIBEX.slnx not found");

        var keys = new HashSet<string>();
        var prefixes = new HashSet<string>();
        // Group 1 is the first literal of String or Prepare, and group 2 catches a following "+",
        // which marks that literal as a prefix only. Groups 3 and 4 are the two keys of
        // PluralFormat, and group 5 is a literal before .String(). Literals containing a quote are
        // not matched.
        var call = new Regex(@"Translator\.(?:String|Prepare)\(\s*""([^""]+)""\s*(\+)?|Translator\.PluralFormat\(\s*""([^""]+)""\s*,\s*""([^""]+)""|""([^""]+)""\.String\(\)");
        foreach (string file in Directory.EnumerateFiles(Path.Combine(root, "ELRIBEX", "src"), "*.cs", SearchOption.AllDirectories))
        {
            foreach (Match m in call.Matches(File.ReadAllText(file)))
            {
                if (m.Groups[2].Success) prefixes.Add(m.Groups[1].Value); // "listening." + key: built at run time
                else foreach (int g in new[] { 1, 3, 4, 5 })
                    if (m.Groups[g].Success) keys.Add(m.Groups[g].Value);
            }
        }
        // If the pattern stopped matching, an empty key set would let every later check pass.
        Assert.True(keys.Count > 100, $"only {keys.Count} keys found: the pattern no longer matches the code");

        // Sorted before comparing, so order may change but counts may not: "{0} of {1}" against
        // "{1} {0}" passes, while "{0}" against "{0} {0}" fails.
        var placeholder = new Regex(@"\{\d+\}");
        var english = Load(root, "en");
        foreach (string lang in Languages)
        {
            var texts = Load(root, lang);
            Assert.Empty(keys.Where(k => !texts.ContainsKey(k)).Select(k => $"{lang}: {k}"));
            Assert.Empty(prefixes.Where(p => !texts.Keys.Any(k => k.StartsWith(p))).Select(p => $"{lang}: {p}*"));
            // Equal key sets also make the english[t.Key] lookup below always succeed.
            Assert.Equal(english.Keys.Order(), texts.Keys.Order());
            // A translation keeps exactly the placeholders of the English text.
            Assert.Empty(texts.Where(t => !placeholder.Matches(t.Value).Select(x => x.Value).Order()
                .SequenceEqual(placeholder.Matches(english[t.Key]).Select(x => x.Value).Order())).Select(t => $"{lang}: {t.Key}"));
        }
    }

    /// <summary>
    /// Parses one language file into a map from key to text.
    /// </summary>
    private static Dictionary<string, string> Load(string root, string lang)
        => YamlLocalizationBuilderExtensions.Parse(File.ReadAllText(Path.Combine(root, "ELRIBEX", "lang", lang + ".yaml")));
}
