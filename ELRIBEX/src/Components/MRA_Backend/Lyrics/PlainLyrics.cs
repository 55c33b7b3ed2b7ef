using System.Net.Http;
using GarmeTo;
using JadShazamAPI.Components.New;
using ELRIBEX.Components.MRA_Backend;
using static ELRIBEX.Components.Data.LyricData;

namespace ELRIBEX.Components.MRA_Backend.Lyrics
{
    /// <summary>
    /// The plain lyrics request of the lyrics window: asks each source in turn and gives the first
    /// lyrics with text, in the shape LyricPage shows.
    /// </summary>
    public static class PlainLyrics
    {
        /// <summary>Sources asked, in order.</summary>
        public static readonly LyricsAPI[] Sources = [LyricsAPI.LrcLib, LyricsAPI.LewdHutao, LyricsAPI.MRA];

        /// <summary>
        /// The first source's lyrics that have text. When none has any, the result has no lines;
        /// when a source failed on the network and none answered, it is an internet error.
        /// </summary>
        public static async Task<LyricGetRootData> GetAsync(NewMusic music, Func<LyricsAPI, NewMusic, Task<LyricsData>>? getter = null)
        {
            getter ??= LyricsGetter.GetLyricsUnSynced;
            bool networkFailed = false;
            foreach (var api in Sources)
            {
                try
                {
                    var data = await getter(api, music);
                    if (data == null)
                        continue;
                    if (data.IsInternetError)
                        networkFailed = true;
                    if (data.Lines.Any(l => !string.IsNullOrWhiteSpace(l?.Text)))
                        return ToRootData(data);
                }
                catch (HttpRequestException e)
                {
                    networkFailed = true;
                    Debugg.WriteLine($"[PlainLyrics] {api}: {e.Message}");
                }
                catch (Exception e)
                {
                    Debugg.WriteLine($"[PlainLyrics] {api}: {e.Message}");
                }
            }
            return networkFailed
                ? new LyricGetRootData { IsError = true, IsInternetError = true }
                : new LyricGetRootData();
        }

        /// <summary>Lyrics lines as the lyric window's data (offsets kept, footer as the footer).</summary>
        public static LyricGetRootData ToRootData(LyricsData data) => new()
        {
            IsError = data.IsError,
            IsInternetError = data.IsInternetError,
            ErrorMessage = data.ErrorMessage,
            root = new Root
            {
                syncedtext = data.Lines.Select(l => new Syncedtext { offset = l?.Offset ?? -1, text = l?.Text ?? "" }).ToList(),
                footer = data.FooterText,
            },
        };
    }
}
