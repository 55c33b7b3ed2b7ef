/*
 * Holds the shapes of lyric lookup results: raw root data with syncedtext lines and provider info,
 * and LyricGetTextData, which flattens that root into one plain lyric string plus error flags for
 * display.
 */
using JadShazamAPI;

namespace ELRIBEX.Components.Data
{
    public class LyricData
    {
        public class LyricGetTextData {
            public LyricGetTextData() { }
            /// <summary>
            /// A null source keeps all defaults: no error flags, and an empty message and empty
            /// lyrics.
            /// </summary>
            public LyricGetTextData(LyricGetRootData data) {
                if (data == null)
                {
                    return;
                }
                IsError = data.IsError;
                IsInternetError = data.IsInternetError;
                ErrorMessage = data.ErrorMessage;
                MusixMatch = data.MusixMatch;
                // Lines are joined with newlines, so texts "a" and "b" become "a\nb"; any
                // exception while joining, such as a null entry, is swallowed and leaves Lyrics
                // empty.
                try
                {
                    if (data != null && data.root != null && data.root.syncedtext != null)
                        Lyrics = string.Join('\n', data.root.syncedtext.Select(x => x.text));
                }
                catch (Exception)
                {
                }

                Lyrics ??= "";
                // The credit from translation key "lyrics.musixmatch" is appended after a blank
                // line only when lyrics exist and the source is flagged MusixMatch.
                if (!string.IsNullOrEmpty(Lyrics) && MusixMatch)
                {
                    Lyrics += "\n\n" + Lepo.i18n.Translator.String("lyrics.musixmatch");
                }
            }
            public bool IsError { get; set; }
            public bool IsInternetError { get; set; }
            public string ErrorMessage { get; set; } = "";
            public string Lyrics { get; set; } = "";
            public bool MusixMatch { get; set; } = false;
        }
        public class LyricGetRootData
        {
            public bool IsError { get; set; }
            public bool IsInternetError { get; set; }
            public string ErrorMessage { get; set; } = "";
            public Root root { get; set; }
            public bool MusixMatch { get; internal set; } = false;
        }
        public class Beacondata
        {
            public string subtitleid { get; set; }
            public string providername { get; set; }
            public string commontrackid { get; set; }
        }

        public class Root
        {
            public List<Syncedtext> syncedtext { get; set; }
            public string footer { get; set; }
            public Beacondata beacondata { get; set; }
        }

        /// <summary>
        /// Another response shape: a success flag and the same Syncedtext lines under data.
        /// </summary>
        public class JadRoot
        {
            public List<Syncedtext> data { get; set; }
            public bool success { get; set; }
        }

        public class Syncedtext
        {
            public int offset { get; set; }
            public string text { get; set; }
        }
    }
}
