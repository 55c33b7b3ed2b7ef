/*
 * Turns a list of songs into export text in one of several formats. ExportFieldResolver maps each
 * field id to a display name, a category and a getter on the song, and its Get turns an unknown id
 * or a null value into "". Every formatter reads cells through the base class's Value, so all
 * formats share that rule. Each formatter takes the songs and the ordered field ids and builds one
 * string. YAML's Quoted escaping is reused by TOML, and the template formatter takes its fields
 * from its own template, not from fieldIds.
 */
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using JadShazamAPI.Components.New;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ELRIBEX.Components.ExportData
{
    /// <summary>The fields a song can be exported with: id → (display name, category, value).</summary>
    public static class ExportFieldResolver
    {
        /// <summary>
        /// Keys compare case-sensitively; Find gives case-insensitive lookup. Getters may return
        /// null, which Get turns into "".
        /// </summary>
        public static IReadOnlyDictionary<string, (string DisplayName, string Category, Func<NewMusic, string> Get)> Map { get; } =
            new Dictionary<string, (string, string, Func<NewMusic, string>)>
            {
                ["Title"] = ("Title", "Song", m => m.Title),
                ["Artist"] = ("Artist", "Song", m => m.ArtistText),
                ["Album"] = ("Album", "Song", m => m.Album?.Name),
                ["Genres"] = ("Genres", "Song", m => string.Join("; ", m.Genres ?? [])),
                ["ReleaseYear"] = ("Release year", "Song", m => m.ReleaseYear),
                ["Duration"] = ("Duration", "Song", m => m.Duration is { } d ? d.ToString(d.TotalHours >= 1 ? @"h\:mm\:ss" : @"m\:ss", CultureInfo.InvariantCulture) : null),
                ["IsExplicit"] = ("Explicit", "Song", m => m.IsExplicit?.ToString()),
                ["ISRC"] = ("ISRC", "Identifiers", m => m.ISRC),
                ["ShazamId"] = ("Shazam id", "Identifiers", m => m.ShazamId),
                ["AppleId"] = ("Apple Music id", "Identifiers", m => m.AppleId),
                ["SpotifyLink"] = ("Spotify", "Links", m => m.Links?.Spotify),
                ["YoutubeLink"] = ("YouTube", "Links", m => m.Links?.Youtube),
                ["AppleMusicLink"] = ("Apple Music", "Links", m => m.Links?.AppleMusic),
                ["SoundCloudLink"] = ("SoundCloud", "Links", m => m.Links?.SoundCloud),
                ["DeezerLink"] = ("Deezer", "Links", m => m.Links?.Deezer),
                ["ImageUrl"] = ("Cover image", "Media", m => m.ImageUrl),
                ["PreviewAudio"] = ("Preview audio", "Media", m => m.PreviewAudio),
            };

        /// <summary>The field's text for the song; "" for an unknown field or a missing value.</summary>
        public static string Get(NewMusic music, string fieldId) =>
            music != null && fieldId != null && Map.TryGetValue(fieldId, out var field) ? field.Get(music) ?? "" : "";

        /// <summary>Field id with the map's spelling for a case-insensitive key, or null.</summary>
        public static string Find(string key) =>
            Map.Keys.FirstOrDefault(k => string.Equals(k, key, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>Writes songs as text in one format; columns/keys follow the order of fieldIds.</summary>
    public abstract class ExportFormatter
    {
        public abstract string Name { get; }
        public abstract string DefaultExtension { get; }

        public abstract string Format(IEnumerable<NewMusic> music, List<string> fieldIds);

        /// <summary>
        /// A formatter shown as an object displays its format name.
        /// </summary>
        public override string ToString() => Name;

        protected static string Value(NewMusic music, string fieldId) => ExportFieldResolver.Get(music, fieldId);
    }

    /// <summary>An array of objects with string values.</summary>
    public class JsonExportFormatter : ExportFormatter
    {
        public override string Name => "JSON";
        public override string DefaultExtension => "json";

        /// <summary>
        /// Distinct is needed because a JObject throws when two properties share a name; an unknown
        /// id still gets a property with "".
        /// </summary>
        public override string Format(IEnumerable<NewMusic> music, List<string> fieldIds) =>
            new JArray(music.Select(m => new JObject(fieldIds.Distinct().Select(f => new JProperty(f, Value(m, f)))))).ToString(Formatting.Indented);
    }

    /// <summary>Header of field ids, then one row a song; every cell quoted, quotes doubled.</summary>
    public class CsvExportFormatter : ExportFormatter
    {
        public override string Name => "CSV";
        public override string DefaultExtension => "csv";

        public override string Format(IEnumerable<NewMusic> music, List<string> fieldIds)
        {
            var sb = new StringBuilder();
            // The header holds the raw field ids, not display names, and is quoted like the data
            // cells.
            sb.AppendLine(string.Join(",", fieldIds.Select(Quote)));
            foreach (var m in music)
                sb.AppendLine(string.Join(",", fieldIds.Select(f => Quote(Value(m, f)))));
            return sb.ToString();
        }

        /// <summary>
        /// He said "hi" becomes "He said ""hi""", and null becomes "".
        /// </summary>
        public static string Quote(string value) => "\"" + (value ?? "").Replace("\"", "\"\"") + "\"";
    }

    public class MarkdownExportFormatter : ExportFormatter
    {
        public override string Name => "Markdown";
        public override string DefaultExtension => "md";

        public override string Format(IEnumerable<NewMusic> music, List<string> fieldIds)
        {
            var sb = new StringBuilder();
            // The header uses display names, with the raw id for a field the map does not know.
            sb.AppendLine("| " + string.Join(" | ", fieldIds.Select(f => Cell(ExportFieldResolver.Map.TryGetValue(f, out var x) ? x.DisplayName : f))) + " |");
            // One " --- |" per field; with no fields the separator is just "|".
            sb.AppendLine("|" + string.Concat(fieldIds.Select(_ => " --- |")));
            foreach (var m in music)
                sb.AppendLine("| " + string.Join(" | ", fieldIds.Select(f => Cell(Value(m, f)))) + " |");
            return sb.ToString();
        }

        /// <summary>
        /// A row must stay on one line and a bare pipe would split the cell, so "a|b\nc" becomes
        /// "a\|b c".
        /// </summary>
        private static string Cell(string text) => Regex.Replace(text ?? "", @"\r?\n", " ").Replace("|", "\\|");
    }

    /// <summary>A list of maps with double-quoted strings.</summary>
    public class YamlExportFormatter : ExportFormatter
    {
        public override string Name => "YAML";
        public override string DefaultExtension => "yaml";

        public override string Format(IEnumerable<NewMusic> music, List<string> fieldIds)
        {
            var sb = new StringBuilder();
            foreach (var m in music)
            {
                // The first key opens the song's list entry; later keys are indented two spaces so
                // they stay in the same map.
                string prefix = "- ";
                foreach (var f in fieldIds)
                {
                    sb.Append(prefix).Append(f).Append(": ").AppendLine(Quoted(Value(m, f)));
                    prefix = "  ";
                }
                // With no fields each song still writes an empty map, so the entry count matches
                // the song count.
                if (fieldIds.Count == 0) sb.AppendLine("- {}");
            }
            // No songs gives an empty YAML list rather than empty text.
            return sb.Length == 0 ? "[]" + Environment.NewLine : sb.ToString();
        }

        /// <summary>A double-quoted string with \ " and control characters escaped (YAML and TOML share this form).</summary>
        internal static string Quoted(string text)
        {
            var sb = new StringBuilder("\"");
            foreach (char c in text ?? "")
                sb.Append(c switch
                {
                    '\\' => "\\\\",
                    '"' => "\\\"",
                    '\n' => "\\n",
                    '\r' => "\\r",
                    '\t' => "\\t",
                    _ when char.IsControl(c) => $"\\u{(int)c:X4}",
                    _ => c.ToString(),
                });
            return sb.Append('"').ToString();
        }
    }

    /// <summary>An array of tables named "songs".</summary>
    public class TomlExportFormatter : ExportFormatter
    {
        public override string Name => "TOML";
        public override string DefaultExtension => "toml";

        public override string Format(IEnumerable<NewMusic> music, List<string> fieldIds)
        {
            var sb = new StringBuilder();
            foreach (var m in music)
            {
                // A blank line separates tables, but none comes before the first.
                if (sb.Length > 0) sb.AppendLine();
                sb.AppendLine("[[songs]]");
                foreach (var f in fieldIds)
                    sb.Append(Regex.IsMatch(f, "^[A-Za-z0-9_-]+$") ? f : YamlExportFormatter.Quoted(f)).Append(" = ").AppendLine(YamlExportFormatter.Quoted(Value(m, f)));
            }
            return sb.ToString();
        }
    }

    /// <summary>&lt;songs&gt; with one &lt;song&gt; a song and one element a field.</summary>
    public class XmlExportFormatter : ExportFormatter
    {
        public override string Name => "XML";
        public override string DefaultExtension => "xml";

        public override string Format(IEnumerable<NewMusic> music, List<string> fieldIds)
        {
            var doc = new XDocument(new XDeclaration("1.0", "utf-8", null),
                new XElement("songs", music.Select(m => new XElement("song",
                    fieldIds.Where(f => Regex.IsMatch(f, "^[A-Za-z_][A-Za-z0-9_.-]*$")).Select(f => new XElement(f, Strip(Value(m, f))))))));
            // XDocument.ToString leaves out the declaration, so it is written in front by hand.
            return doc.Declaration + Environment.NewLine + doc;
        }

        /// <summary>Characters XML 1.0 cannot hold are left out.</summary>
        private static string Strip(string text) => new(text.Where(XmlConvertIsValid).ToArray());

        /// <summary>
        /// IsXmlChar rejects each half of a surrogate pair on its own, so both halves are kept to
        /// keep characters outside the basic plane.
        /// </summary>
        private static bool XmlConvertIsValid(char c) => System.Xml.XmlConvert.IsXmlChar(c) || char.IsSurrogate(c);
    }

    /// <summary>
    /// Extended M3U: "#EXTINF:seconds,Artist - Title" and the song's address: the first selected
    /// field holding a web address or file path, else its first platform link. Songs with no
    /// address are left out.
    /// </summary>
    public class M3uExportFormatter : ExportFormatter
    {
        public override string Name => "M3U";
        public override string DefaultExtension => "m3u";

        /// <summary>
        /// Fallback addresses, tried in this order after the selected fields.
        /// </summary>
        private static readonly string[] LinkFields = ["YoutubeLink", "SpotifyLink", "AppleMusicLink", "SoundCloudLink", "DeezerLink", "PreviewAudio"];

        public override string Format(IEnumerable<NewMusic> music, List<string> fieldIds)
        {
            var sb = new StringBuilder();
            sb.AppendLine("#EXTM3U");
            foreach (var m in music)
            {
                // The selected fields come first: with [Title, YoutubeLink], Title is skipped as
                // not a location and the YouTube link is used.
                string location = fieldIds.Concat(LinkFields).Select(f => Value(m, f)).FirstOrDefault(IsLocation);
                if (location == null) continue;
                // An unknown length is written as -1; fractions are cut, so 225.9 s gives 225.
                int seconds = m.Duration.HasValue ? (int)m.Duration.Value.TotalSeconds : -1;
                // Line breaks are removed so the name cannot spill past the EXTINF line.
                sb.AppendLine($"#EXTINF:{seconds},{m.FullName.Replace("\n", " ").Replace("\r", "")}");
                sb.AppendLine(location);
            }
            return sb.ToString();
        }

        private static bool IsLocation(string value) =>
            !string.IsNullOrWhiteSpace(value) && (Uri.TryCreate(value, UriKind.Absolute, out var uri) && uri.Scheme is "http" or "https" or "file" || Path.IsPathRooted(value));
    }

    /// <summary>A whole HTML page with one table.</summary>
    public class HtmlExportFormatter : ExportFormatter
    {
        public override string Name => "HTML";
        public override string DefaultExtension => "html";

        public override string Format(IEnumerable<NewMusic> music, List<string> fieldIds)
        {
            // Encodes null as "" so every cell and header is escaped.
            static string E(string s) => WebUtility.HtmlEncode(s ?? "");
            var sb = new StringBuilder();
            sb.AppendLine("<!DOCTYPE html>");
            sb.AppendLine("<html><head><meta charset=\"utf-8\"><title>MRA export</title>");
            sb.AppendLine("<style>body{font-family:sans-serif}table{border-collapse:collapse}th,td{border:1px solid #ccc;padding:4px 8px;text-align:left}</style></head><body>");
            sb.AppendLine("<table>");
            sb.AppendLine("<tr>" + string.Concat(fieldIds.Select(f => "<th>" + E(ExportFieldResolver.Map.TryGetValue(f, out var x) ? x.DisplayName : f) + "</th>")) + "</tr>");
            foreach (var m in music)
                sb.AppendLine("<tr>" + string.Concat(fieldIds.Select(f => "<td>" + Cell(Value(m, f)) + "</td>")) + "</tr>");
            sb.AppendLine("</table>");
            sb.AppendLine("</body></html>");
            return sb.ToString();

            // Only absolute http or https values become links, with both the href and the text
            // encoded.
            static string Cell(string v) => Uri.TryCreate(v, UriKind.Absolute, out var u) && u.Scheme is "http" or "https"
                ? $"<a href=\"{E(v)}\">{E(v)}</a>" : E(v);
        }
    }

    /// <summary>
    /// One line a song from a template such as "{Title} - {Artist}". Keys are the field ids in any
    /// case; an unknown key stays as written, so a typo shows in the preview.
    /// </summary>
    public class TemplateExportFormatter : ExportFormatter
    {
        /// <summary>
        /// Captures the text between braces that holds no brace: "{Title}" captures "Title", and in
        /// "{{x}}" only the inner "{x}" matches.
        /// </summary>
        private static readonly Regex Placeholder = new(@"\{([^{}]+)\}", RegexOptions.Compiled);

        /// <summary>
        /// A null template becomes "", so each song then writes an empty line.
        /// </summary>
        public TemplateExportFormatter(string template) => Template = template ?? "";

        public string Template { get; }
        public override string Name => "Custom template";
        public override string DefaultExtension => "txt";

        public override string Format(IEnumerable<NewMusic> music, List<string> fieldIds)
        {
            var sb = new StringBuilder();
            foreach (var m in music)
                sb.AppendLine(Placeholder.Replace(Template, match =>
                    ExportFieldResolver.Find(match.Groups[1].Value.Trim()) is { } id ? Value(m, id) : match.Value));
            return sb.ToString();
        }
    }
}
