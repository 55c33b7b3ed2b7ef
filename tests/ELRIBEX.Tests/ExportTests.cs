/*
 * Every formatter gets the same two songs and the field list Artist, Title, Album. The first song
 * has a quoted title, a Spotify link and a duration, but no album. The second has an album, an
 * ISRC and a Deezer link, but no duration. Most tests compare exact output lines. JSON, XML and
 * YAML are parsed back instead, so only their values and field order are checked.
 */
using System.Xml.Linq;
using ELRIBEX.Components.ExportData;
using JadShazamAPI.Components.New;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ELRIBEX.Tests
{
    public class ExportTests
    {
        /// <summary>One song with a quote and a comma in its title and no album, one plain.</summary>
        private static List<NewMusic> Songs()
        {
            var a = new NewMusic { Title = "He said \"hi\", ok", Artists = [Identifier.FromName("Mira Vale")], Duration = TimeSpan.FromSeconds(201) };
            a.Links.Spotify = "https://open.spotify.com/track/abc";
            var b = new NewMusic { Title = "Northbound", Artists = [Identifier.FromName("Kato")], Album = Identifier.FromName("Lines"), ISRC = "XXA1" };
            b.Links.Deezer = "https://www.deezer.com/track/9";
            return [a, b];
        }

        private static readonly List<string> Fields = ["Artist", "Title", "Album"];

        /// <summary>
        /// Splits on both line-end styles and drops empty lines, so no test depends on the newline
        /// used or on a trailing newline.
        /// </summary>
        private static string[] Lines(string text) => text.Split(["\r\n", "\n"], StringSplitOptions.RemoveEmptyEntries);

        [Fact]
        public void CsvQuotesEveryCellInSelectionOrder()
        {
            var lines = Lines(new CsvExportFormatter().Format(Songs(), Fields));
            // Every cell is quoted, inner quotes are doubled, and the missing album becomes an
            // empty quoted cell.
            Assert.Equal(["\"Artist\",\"Title\",\"Album\"", "\"Mira Vale\",\"He said \"\"hi\"\", ok\",\"\"", "\"Kato\",\"Northbound\",\"Lines\""], lines);
        }

        [Fact]
        public void JsonIsAnArrayOfStringObjects()
        {
            var json = JArray.Parse(new JsonExportFormatter().Format(Songs(), Fields));
            Assert.Equal(2, json.Count);
            // The object's properties follow the order of Fields.
            Assert.Equal(Fields, ((JObject)json[0]).Properties().Select(p => p.Name));
            Assert.Equal("He said \"hi\", ok", (string)json[0]["Title"]);
            // A missing album is exported as an empty string, not as null or an absent property.
            Assert.Equal("", (string)json[0]["Album"]);
        }

        [Fact]
        public void M3uHasExtinfAndAddressLines()
        {
            var lines = Lines(new M3uExportFormatter().Format(Songs(), Fields));
            // The EXTINF duration is 201 for the first song and -1 for the second, which has none.
            // Each address line is the link the song has.
            Assert.Equal(["#EXTM3U", "#EXTINF:201,Mira Vale - He said \"hi\", ok", "https://open.spotify.com/track/abc", "#EXTINF:-1,Kato - Northbound", "https://www.deezer.com/track/9"], lines);
        }

        [Fact]
        public void TemplateFillsKnownKeysAndKeepsUnknownOnes()
        {
            // Keys match without regard to case. The unknown {Nope} stays as written, and {ISRC}
            // is filled although it is not in Fields, leaving an empty value and a trailing space
            // for the first song.
            var lines = Lines(new TemplateExportFormatter("{title} by {Artist} [{Nope}] {ISRC}").Format(Songs(), Fields));
            Assert.Equal(["He said \"hi\", ok by Mira Vale [{Nope}] ", "Northbound by Kato [{Nope}] XXA1"], lines);
        }

        [Fact]
        public void OtherFormatsKeepValuesAndOrder()
        {
            var xml = XDocument.Parse(new XmlExportFormatter().Format(Songs(), Fields));
            Assert.Equal(Fields, xml.Root!.Elements("song").First().Elements().Select(e => e.Name.LocalName));
            Assert.Equal("He said \"hi\", ok", xml.Root.Elements("song").First().Element("Title")!.Value);

            var yaml = new YamlDotNet.Serialization.Deserializer().Deserialize<List<Dictionary<string, string>>>(new YamlExportFormatter().Format(Songs(), Fields));
            Assert.Equal("He said \"hi\", ok", yaml[0]["Title"]);
            Assert.Equal("Lines", yaml[1]["Album"]);

            var toml = Lines(new TomlExportFormatter().Format(Songs(), Fields));
            // TOML escapes the inner quotes with backslashes; only the first song's table is
            // checked.
            Assert.Equal(["[[songs]]", "Artist = \"Mira Vale\"", "Title = \"He said \\\"hi\\\", ok\"", "Album = \"\""], toml.Take(4));

            var md = Lines(new MarkdownExportFormatter().Format(Songs(), Fields));
            // Markdown cells are not escaped, and the empty album leaves two spaces between the
            // bars.
            Assert.Equal(["| Artist | Title | Album |", "| --- | --- | --- |", "| Mira Vale | He said \"hi\", ok |  |", "| Kato | Northbound | Lines |"], md);

            // HTML writes the inner quotes as entities.
            Assert.Contains("<td>He said &quot;hi&quot;, ok</td>", new HtmlExportFormatter().Format(Songs(), Fields));
        }
    }
}
