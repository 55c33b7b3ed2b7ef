/*
 * Looks up lyrics for a track from several online sources, picked by an enum value for plain or
 * synced lyrics. Each public entry point for LrcLib, LewdHutao and MRA passes its fetch to
 * Cacher.CachedAsync together with the title, artist text and any extra arguments. Each fetch
 * tries a fixed sequence of requests and returns the first LyricsData it can parse. It returns
 * null when every attempt fails. JSON parse errors are logged and count as no result instead of
 * being thrown.
 */
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using JadShazamAPI.Components.New;
using GarmeTo;
using ELRIBEX.Components.Helpers;
using ELRIBEX.Components.MRA_Backend.Types;
using ELRIBEX.New_2026.Supporters;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using YoutubeExplode.Videos;

namespace ELRIBEX.Components.MRA_Backend.Lyrics
{
    public class LyricsGetter
    {
        /// <summary>
        /// Plain-lyrics dispatcher. An unrecognised API value gives an already completed task with
        /// a null result instead of throwing.
        /// </summary>
        public static Task<LyricsData> GetLyricsUnSynced(LyricsAPI api, NewMusic music)
        {
            return api switch
            {
                LyricsAPI.Default => TryGetLyricsFromMusicInnerLyrics(music),
                LyricsAPI.LewdHutao => TryGetLyricsFromLewdHutao(music),
                LyricsAPI.LrcLib => TryGetLyricsFromLrcLib(music),
                LyricsAPI.MRA => TryGetLyricsFromMRA(music),
                _ => Task.FromResult<LyricsData>(null)
            };
        }

        /// <summary>
        /// A durationInMs of -1 means no duration is known. The value is passed to the cache call
        /// along with the title and artist.
        /// </summary>
        private static Task<LyricsData> TryGetLyricsFromLrcLib(NewMusic music, int durationInMs = -1)
        {
            return Cacher.CachedAsync(() => FetchLyricsFromLrcLib(music, durationInMs), music.Title, music.ArtistText, durationInMs);
        }

        private static async Task<LyricsData> FetchLyricsFromLrcLib(NewMusic music, int durationInMs = -1)
        {
            string artistName = music.ArtistText;
            string trackName = music.Title;
            // Converts to whole seconds, rounding down: 215999 ms gives 215.999, floored to 215.
            // Zero or negative input stays -1.
            int durationSeconds = durationInMs > 0
                ? (int)MathF.Floor(durationInMs / 1000f)
                : -1;

            // Yields search attempts from most to least exact. First the exact artist and title,
            // then the title with parenthesised parts removed, then the first listed artist when
            // the track has several.
            IEnumerable<(string artist, string track)> Candidates()
            {
                yield return (artistName, trackName);

                // Each parenthesised part and the whitespace around it becomes one space. For
                // example, "Song (Live) Edit" becomes "Song Edit" and "Song (Remix)" becomes
                // "Song". A title with nothing to strip is not retried.
                string stripped = Regex.Replace(trackName, @"\s*\(.*?\)\s*", " ").Trim();
                if (stripped != trackName)
                    yield return (artistName, stripped);

                if (music.Artists.Count > 1)
                {
                    // When the first artist has no name, the lead artist is an empty string.
                    string leadArtist = music.Artists.Count > 0 && !string.IsNullOrEmpty(music.Artists[0].Name)
                        ? music.Artists[0].Name
                        : string.Empty;
                    yield return (leadArtist, trackName);
                }
            }

            foreach (var (artist, track) in Candidates())
            {
                string cachedUrl = ServerLinksNew.LrcLibCached(artist, track, durationSeconds);
                string liveUrl   = ServerLinksNew.LrcLib(artist, track, durationSeconds);

                // The cached and live endpoints are queried at the same time. The first reply with
                // lyrics wins. If the first finished reply is null, the other is awaited before
                // the loop moves to the next candidate.
                var cachedTask = SendLrcLibRequest(cachedUrl);
                var liveTask   = SendLrcLibRequest(liveUrl);

                var completed = await Task.WhenAny(cachedTask, liveTask);
                var result = await completed;
                if (result != null)
                    return result;

                // Picks whichever of the two tasks did not finish first.
                var other = ReferenceEquals(completed, cachedTask) ? liveTask : cachedTask;
                if (other != null)
                {
                    var fallback = await other;
                    if (fallback != null) 
                        return fallback;
                }
            }

            // Reached only when every candidate came back empty from both endpoints.
            return null;
        }

        /// <summary>
        /// Returns null for an empty reply. Otherwise it prefers the syncedLyrics field and falls
        /// back to plainLyrics, so the result may be timed or plain text. If both fields are
        /// missing, an empty string goes to LyricsData.FromString.
        /// </summary>
        private static async Task<LyricsData> SendLrcLibRequest(string url)
        {
            var json = await url.GET().SendAndReadAsync();
            if (string.IsNullOrEmpty(json))
                return null;

            try
            {
                var root = JToken.Parse(json);

                string synced = string.Empty;
                var syncedToken = root.Value<string>("syncedLyrics");
                if (string.IsNullOrEmpty(synced))
                    synced = syncedToken ?? string.Empty;

                string plain = root.Value<string>("plainLyrics");
                if (string.IsNullOrEmpty(synced))
                    synced = plain ?? string.Empty;

                return LyricsData.FromString(synced);
            }
            catch (Exception e)
            {
                // A malformed reply is logged and gives null, so one bad answer does not abort the
                // caller's candidate loop.
                Debugg.WriteLine($"[LyricsGetter.SendLrcLibRequest] Error while parsing json: {e.Message}");
            }

            return null;
        }

        public static async Task<LyricsData> TryGetLyricsFromMusicInnerLyrics(NewMusic music)
        {
            if (string.IsNullOrEmpty(music.LyricsLink))
                return null;

            return null; 
        }

        /// <summary>
        /// isSynced and durationInMs are forwarded to the request link and to the cache call.
        /// </summary>
        public static Task<LyricsData> TryGetLyricsFromMRA(NewMusic music, int durationInMs = -1, bool isSynced = false)
        {
            return Cacher.CachedAsync(() => FetchLyricsFromMRA(music, durationInMs, isSynced), music.Title, music.ArtistText, durationInMs, isSynced);
        }

        private static async Task<LyricsData> FetchLyricsFromMRA(NewMusic music, int durationInMs = -1, bool isSynced = false)
        {
            // Only users at the Supporter tier reach this source. Everyone else gets null without
            // any request being sent.
            if (!await SupporterSystem.IsSupporter(SupporterSystem.SupporterTiers.Supporter))
                return null;

            var songUrl = ServerLinksNew.MRALyricsLink(music, durationInMs, isSynced);
            // The auth step is awaited first, and the authorised request is then sent and read as
            // a string.
            var raw = await (await songUrl.GET().AttachMRAAuth()).SendAndReadAsync();

            var response = JsonConvert.DeserializeObject<MRAAPIResponse>(raw);

            // ISRC fallback — hit a URL with isrc stripped
            if (response != null && response.GetErrorCode() == MRAErrorCodes.Not_Found)
            {
                // A Not_Found reply triggers exactly one retry. The retry's response replaces the
                // first one, whatever its outcome.
                var fallbackUrl = songUrl.RemoveQueryParam("isrc");
                var fallbackRaw = await (await fallbackUrl.GET().AttachMRAAuth()).SendAndReadAsync();
                response = JsonConvert.DeserializeObject<MRAAPIResponse>(fallbackRaw);
            }

            // Null here means the reply could not be deserialized into a response.
            if (response == null)
                return null;

            // The reply's data carries the lyrics text (synced when asked for and available).
            var lyrics = response.IsSuccess ? response.GetData<JObject>()?.Value<string>("lyrics") : null;
            // An unsuccessful reply and empty lyrics both end as null.
            return string.IsNullOrEmpty(lyrics) ? null : LyricsData.FromString(lyrics);
        }

        public static async Task<LyricsData> TryGetLyricsFromLyricsOVH(NewMusic music)
        {
            return null;
        }

        public static Task<LyricsData> TryGetLyricsFromLewdHutao(NewMusic music)
        {
            return Cacher.CachedAsync(() => FetchLyricsFromLewdHutao(music), music.Title, music.ArtistText);
        }

        /// <summary>
        /// Tries three lookups in order and stops at the first hit: by YouTube video id, then by
        /// name on Musixmatch, then by name on YouTube.
        /// </summary>
        private static async Task<LyricsData> FetchLyricsFromLewdHutao(NewMusic music)
        {
            LyricsData result = null;

            result = await GetFromLewdHutaoYoutubeId(music);
            if (result != null) return result;

            result = await GetFromLewdHutaoMusixmatchName(music);
            if (result != null) return result;

            result = await GetFromLewdHutaoYoutubeName(music);
            if (result != null) return result;

            return null;
        }

        static async Task<LyricsData> GetFromLewdHutaoYoutubeId(NewMusic music)
        {
            // Skipped when the track has no YouTube video id link or the id does not parse.
            if (!music.Links.Has(Link.YOUTUBEVIDEOID, out string vidId))
                return null;

            var id = VideoId.TryParse(vidId);
            if (id == null)
                return null;

            var songUrl = ServerLinksNew.LewdHutao(ServerLinksNew.LewdHutaoPlatform.Youtube, id);
            return await SendLewdHutaoRequest(songUrl);
        }

        static async Task<LyricsData> GetFromLewdHutaoYoutubeName(NewMusic music) =>
            await GetFromLewdHutaoFromName(music, ServerLinksNew.LewdHutaoPlatform.Youtube);

        static async Task<LyricsData> GetFromLewdHutaoMusixmatchName(NewMusic music) =>
            await GetFromLewdHutaoFromName(music, ServerLinksNew.LewdHutaoPlatform.Musixmatch);

        /// <summary>
        /// Tries artist and title together first, then the title alone with an empty artist as a
        /// looser second attempt.
        /// </summary>
        static async Task<LyricsData> GetFromLewdHutaoFromName(NewMusic music, ServerLinksNew.LewdHutaoPlatform platform)
        {
            var artist = music.ArtistText;
            var trackName = music.Title;

            LyricsData result;
            {
                var songUrl = ServerLinksNew.LewdHutao(platform, artist, trackName);
                result = await SendLewdHutaoRequest(songUrl);
                if (result != null) return result;
            }

            {
                var songUrl = ServerLinksNew.LewdHutao(platform, string.Empty, trackName);
                result = await SendLewdHutaoRequest(songUrl);
                if (result != null) return result;
            }

            return null;
        }

        static async Task<LyricsData> SendLewdHutaoRequest(string url)
        {
            var t = await url.GET().SendAndReadAsync();
            if (string.IsNullOrEmpty(t))
                return null;

            try
            {
                JToken root = JToken.Parse(t);
                // The lyrics are read from data.lyrics. A missing data object or lyrics field
                // gives null rather than an exception.
                string lyrics = root.Value<JToken>("data")?.Value<string>("lyrics");

                // Allow for synced and unsynced
                if (string.IsNullOrEmpty(lyrics))
                    return null;

                return LyricsData.FromString(lyrics);
            }
            catch (Exception e)
            {
                Debugg.WriteLine($"[LyricsGetter.SendLewdHutaoRequest] Error while parsing json: {e.Message}");
            }

            return null;
        }

        /// <summary>
        /// Synced-lyrics dispatcher. Only LrcLib and MRA are handled and both receive the duration.
        /// Any other value gives a completed null result.
        /// </summary>
        public static Task<LyricsData> GetLyricsSynced(SyncedLyricsAPI api, NewMusic music, int durationInMs)
        {
            return api switch
            {
                SyncedLyricsAPI.LrcLib => TryGetLyricsFromLrcLib(music, durationInMs),
                SyncedLyricsAPI.MRA => TryGetLyricsFromMRA(music, durationInMs, isSynced: true),
                _ => Task.FromResult<LyricsData>(null)
            };
        }
    }
}
