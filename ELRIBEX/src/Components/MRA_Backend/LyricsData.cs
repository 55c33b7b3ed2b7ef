/*
 * Turns plain or timestamped lyrics text into lines that each carry an optional millisecond
 * offset, and renders them back to text. FromString splits the input into lines and parses each
 * one on its own. AsText joins the lines again, with or without their [mm:ss.ff] stamps. Error
 * state comes from an error message combined with an internet failure or an empty line list.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Channels;

namespace ELRIBEX.Components.MRA_Backend
{
    public static class LyricsLinesExtension
    {
        /// <summary>
        /// Each line is written followed by a newline; with includeOffset false, timestamps are
        /// dropped even on synced lines.
        /// </summary>
        public static string AsText(this IEnumerable<LyricsData.LyricsLine?> lines, bool includeOffset = false)
        {
            StringBuilder textBuilder = new StringBuilder();
            foreach (var line in lines)
            {
                textBuilder.AppendLine(line.ToString(includeOffset));
            }
            return textBuilder.ToString();
        }
    }
    public class LyricsData
    {
        /// <summary>
        /// Lyrics count as synced when any line has a positive offset, so a lone [00:00] stamp
        /// (offset 0) does not count.
        /// </summary>
        public bool IsSynced => Lines.Any(x => x.Offset > 0);

        public string FooterText { get; set; } = string.Empty;
        public string ErrorMessage { get; set; } = string.Empty;
        /// <summary>
        /// An error needs a non-empty ErrorMessage plus an internet failure or no lines at all, so
        /// a message left set beside parsed lines is not reported as an error.
        /// </summary>
        public bool IsError => (IsInternetError || Lines is null || Lines.Count == 0) && !string.IsNullOrEmpty(ErrorMessage);

        public bool IsInternetError { get; set; }

        public List<LyricsLine?> Lines = new List<LyricsLine?>();


        [return: System.Diagnostics.CodeAnalysis.NotNullIfNotNull("lyrics")]
        public static LyricsData? FromString(string? lyrics)
        {
            if (string.IsNullOrEmpty(lyrics))
                return null;

            LyricsData data = new LyricsData();

            // Splitting on '\n' and then trimming also strips a trailing '\r' from CRLF text;
            // blank lines stay in the list as empty, unsynced entries.
            foreach (var line in lyrics.Split('\n'))
            {
                data.Lines.Add(LyricsLine.FromString(line.Trim()));
            }

            return data;
        }

        public class LyricsLine
        {
            /// <summary>
            /// Offset time in milliseconds:-1 if not synced
            /// </summary>
            public int Offset { get; set; } = -1;
            public string Text { get; set; } = string.Empty;
            // [Offset]Text
            private static readonly Regex TimeRegex = new Regex(@"^\[(\d{2}):(\d{2})(?:\.(\d{1,3}))?\]\s*(.*)$", RegexOptions.Compiled);

            public static LyricsLine FromString(string lyricsLine)
            {
                if (string.IsNullOrWhiteSpace(lyricsLine))
                    return new LyricsLine();

                var match = TimeRegex.Match(lyricsLine);
                if (!match.Success)
                    return new LyricsLine { Text = lyricsLine.Trim() };

                int minutes = int.Parse(match.Groups[1].Value);
                int seconds = int.Parse(match.Groups[2].Value);
                int milliseconds = 0;

                // Groups[3] is optional: [mm:ss] lines have no fractional part
                if (match.Groups[3].Success)
                {
                    // Padding to three digits makes the fraction read as milliseconds: "[01:02.5]"
                    // gives 500, so the offset is 60000 + 2000 + 500 = 62500.
                    milliseconds = int.Parse(match.Groups[3].Value.PadRight(3, '0'), CultureInfo.InvariantCulture);
                }

                return new LyricsLine
                {
                    Offset = (minutes * 60 * 1000) + (seconds * 1000) + milliseconds,
                    Text = match.Groups[4].Value.Trim()
                };
            }

            public override string ToString()
            {
                return ToString(true);
            }
            public string ToString(bool includeOffsetTime)
            {
                if (Offset < 0 || !includeOffsetTime)
                    return Text;
                var time = TimeSpan.FromMilliseconds(Offset);
                // Prints hundredths of a second, so an offset of 62500 renders as "[01:02.50] "
                // followed by the text.
                return $"[{time:mm\\:ss\\.ff}] {Text}";
            }

        }
    }
}
