/*
 * Finds the SoundCloud track that best matches a known song from its title, artists, duration and
 * optional ISRC and album. FindBestMatchAsync first tries a search that includes the ISRC, then
 * falls back to two artist-and-title searches whose hits are merged and counted. The candidates
 * from both passes are ranked by the same weighted CalculateScore and kept only if they clear a
 * threshold. All searches share one SoundCloudClient whose initialisation goes through
 * RefreshClientToken, so concurrent callers wait on a single initialisation, and a search rejected
 * with 401 or 403 re-initialises the client and retries. A second path scores raw JSON results
 * from SquidSoundCloudApi the same way.
 */
using Newtonsoft.Json.Linq;
using SoundCloudExplode;
using SoundCloudExplode.Search;
using SoundCloudExplode.Tracks;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using JadShazamAPI.Components.New;
namespace ELRIBEX.Components.PlatformMatchers.ELRIBEX
{
    public class SoundCloudMatcher
    {
        /// <summary>
        /// Holds the most recently constructed instance; each new matcher replaces it. The first
        /// read creates one when none was made yet.
        /// </summary>
        public static SoundCloudMatcher Instance { get => _instance ??= new SoundCloudMatcher(); private set => _instance = value; }
        private static SoundCloudMatcher _instance;

        private readonly SoundCloudClient _client;
        private readonly HttpClient _http;

        /// <summary>
        /// Caps how many hits are kept per query; the search asks the library for 50, but
        /// FetchTracksAsync stops reading after this many.
        /// </summary>
        private const int ResultsPerQuery = 10;

        public SoundCloudMatcher()
        {
            _client = new SoundCloudClient();
            _http = GarmeTo.DorrolixHttp.NewHttpClient();
            Instance = this;
        }

        public SoundCloudClient GetClient()
        {
            return _client;
        }
        /// <summary>
        /// Awaits a fresh initialisation before handing out the client, whereas GetClient returns
        /// it in whatever state it is in.
        /// </summary>
        public async Task<SoundCloudClient> GetClientAsync()
        {
            await RefreshClientToken();
            return _client;
        }

        public async Task<string> GetClientIdAsync()
        {
            await RefreshClientToken();
            return _client.ClientId;
        }
        /// <summary>
        /// Set only while an initialisation is running; later callers await its task instead of
        /// starting their own.
        /// </summary>
        private TaskCompletionSource? refresshTokenSource;
        private async Task RefreshClientToken()
        {
            // A refresh is already under way, so this caller waits for that outcome and shares its
            // success or exception.
            if (refresshTokenSource != null)
            {
                await refresshTokenSource.Task;
                return;
            }
            refresshTokenSource = new TaskCompletionSource();
            // If initialisation throws, the waiting callers get the same error and the field is
            // cleared, so the next call initialises afresh.
            try
            {
                await _client.InitializeAsync();
                refresshTokenSource.TrySetResult();
            }
            catch (Exception ex)
            {
                refresshTokenSource.TrySetException(ex);
                throw;
            }
            finally
            {
                // The field is cleared after success and after failure alike, so the next call,
                // for instance after a 401, starts a new initialisation instead of reusing the
                // finished one.
                refresshTokenSource = null;
            }

        }
        /// <summary>
        /// Returns the best-scoring track, or null when nothing reaches 0.55; an ISRC-pass result
        /// skips the text searches only when it clears that pass's own 0.80 bar.
        /// </summary>
        public async Task<Track?> FindBestMatchAsync(string? isrc, string title, ArtistIdentifier artists, int expectedDurationSeconds, string? expectedAlbum = null)
        {
            // The client is initialised on first use, so callers need not call GetClientAsync
            // beforehand.
            if (!_client.IsInitialized)
                await RefreshClientToken();

            // Falls back to the combined artist names when no display text is set; allArtistNames
            // keeps each artist separately so the uploader can match any one of them.
            string artistText = string.IsNullOrWhiteSpace(artists.DisplayText) ? artists.GetCombinedNames() : artists.DisplayText;
            List<string> allArtistNames = artists.Select(a => a.Name).ToList();

            // --- Pass 1: ISRC-based search (highest precision) ---
            if (!string.IsNullOrWhiteSpace(isrc))
            {
                var isrcMatch = await TryIsrcMatchAsync(isrc, title, artistText, allArtistNames, expectedDurationSeconds, expectedAlbum);
                if (isrcMatch != null) return isrcMatch;
            }

            // --- Pass 2: Artist + Title queries ---
            var queries = new[]
            {
                artistText + " " + title,
                title + " " + artistText
            };

            // Both query orders run concurrently. Each one yields at most ResultsPerQuery tracks,
            // and a failed search yields an empty or partial list instead of throwing.
            var fetchTasks = queries.Select(q => FetchTracksAsync(q));
            var results = await Task.WhenAll(fetchTasks);

            // Keyed by track ID, so a track found by both queries is scored once with appearances
            // 2, which feeds the appearance boost in CalculateScore.
            var trackMap = new Dictionary<long, (Track track, int appearances)>();
            foreach (var list in results)
            {
                foreach (var track in list)
                {
                    if (!trackMap.TryGetValue(track.Id, out var entry))
                        trackMap[track.Id] = (track, 1);
                    else
                        trackMap[track.Id] = (entry.track, entry.appearances + 1);
                }
            }

            if (trackMap.Count == 0)
                return null;

            double bestScore = double.MinValue;
            Track? bestTrack = null;

            foreach (var (track, appearances) in trackMap.Values)
            {

                if (track is null)
                    continue;
                // Passes an empty track ISRC with fromIsrc false, so no ISRC bonus applies in this
                // pass. Duration goes from milliseconds to whole seconds by integer division, e.g.
                // 215999 becomes 215.
                double score = CalculateScore(
                            title, artistText, allArtistNames,
                            track.Title,
                            track.User?.Username,
                            (int)(track.Duration ?? 0) / 1000,
                            expectedDurationSeconds,
                            "",
                            isrc,
                            track.PlaybackCount is not null ? (int)track.PlaybackCount : null,
                            appearances,
                            false,
                            expectedAlbum);

                if (score > bestScore)
                {
                    bestScore = score;
                    bestTrack = track;
                }
                // Stops scanning once a candidate reaches 1.05; tracks later in the dictionary are
                // not scored at all.
                if (bestScore >= 1.05)
                    break;

            }

            // A matching title alone contributes only 0.40, so it must be backed by artist or
            // duration agreement to pass 0.55.
            if (bestTrack == null || bestScore < 0.55)
                return null;

            return bestTrack;
        }

        // -------------------------------------------------------
        //  ISRC Pass
        // -------------------------------------------------------

        private async Task<Track?> TryIsrcMatchAsync(
            string isrc, string title, string artistText,
            List<string> allArtistNames, int expectedDurationSeconds, string? expectedAlbum = null)
        {
            // Searches one text query made of the title, artist text and ISRC joined by spaces.
            var rawParts = new[] { title, artistText, isrc };
            var query = string.Join(" ", rawParts);


            var tracks = await FetchTracksAsync(query, 0);
            if (tracks.Count == 0) return null;

            var targetIsrc = isrc.ToLower().Trim();
            double best = double.MinValue;
            Track? bestTrack = null;

            foreach (var track in tracks)
            {

                // No track ISRC is passed but fromIsrc is true, so each candidate can get the flat
                // +0.1 instead of the +0.25 match bonus, provided it is not an alternate version
                // and already scores 0.30.
                double score = CalculateScore(
                    title, artistText, allArtistNames,
                    track.Title,
                    track.User?.Username,
                    (int)(track.Duration ?? 0) / 1000,
                    expectedDurationSeconds,
                    null,
                    isrc,
                    track.PlaybackCount is long ? (int)track.PlaybackCount : null,
                    appearances: 1,
                    fromIsrc: true,
                    expectedAlbum: expectedAlbum);

                if (score > best)
                {
                    best = score;
                    bestTrack = track;
                }
            }

            // Slightly higher threshold for ISRC matches to avoid false positives
            if (bestTrack == null || best < 0.80)
                return null;

            return bestTrack;
        }

        // -------------------------------------------------------
        //  Shared helpers
        // -------------------------------------------------------

        private async Task<List<Track>> FetchTracksAsync(string query, int depth = 0)
        {
            var results = new List<Track>();
            // Depth bounds the auth retries: calls at depth 0 and 1 search, and a call at depth 2
            // returns empty, so a query is attempted at most twice.
            if (depth >= 2) return results;

            try
            {
                await foreach (TrackSearchResult track in _client.Search.GetTracksAsync(query, limit: 50))
                {
                    results.Add(track);
                    // Stops consuming the async stream once ResultsPerQuery tracks are collected.
                    if (results.Count >= ResultsPerQuery) break;
                }
            }
            catch (Exception ex)
            {
                // Only a 401 or 403 found in the message text triggers re-initialisation and a
                // retry; any other exception is swallowed and the tracks gathered before it are
                // returned.
                if (ex.Message.Contains("401") || ex.Message.Contains("403"))
                {
                    await RefreshClientToken();
                    return await FetchTracksAsync(query, depth + 1);
                }
            }

            return results;
        }

        /// <summary>
        /// Follows the same two-query, merge, score and threshold flow as the text pass of
        /// FindBestMatchAsync, but over raw JSON from SquidSoundCloudApi with its own client ID.
        /// The winning permalink is then resolved to a Track through the regular client.
        /// </summary>
        private async Task<Track?> FindBestMatchFromSquidAsync(
            string? isrc, string title, string artistText,
            List<string> allArtistNames, int expectedDurationSeconds, string? expectedAlbum = null)
        {
            try
            {
                string? squidClientId = await SquidSoundCloudApi.GetClientIdAsync(_http);
                if (string.IsNullOrEmpty(squidClientId)) return null;

                var queries = new[]
                {
                    artistText + " " + title,
                    title + " " + artistText
                };

                // (token, appearances) keyed by track ID
                var trackMap = new Dictionary<long, (JObject track, int appearances)>();

                // Unlike the main pass, the two searches run one after the other, and a query that
                // returns null is skipped.
                foreach (var query in queries)
                {
                    var tracks = await SquidSoundCloudApi.SearchAsync(query, squidClientId, _http, ResultsPerQuery);
                    if (tracks is null) continue;
                    foreach (JObject track in tracks.Cast<JObject>())
                    {
                        long id = track.Value<long>("id");
                        if (!trackMap.TryGetValue(id, out var entry))
                            trackMap[id] = (track, 1);
                        else
                            trackMap[id] = (entry.track, entry.appearances + 1);
                    }
                }

                if (trackMap.Count == 0) return null;

                double bestScore = double.MinValue;
                string? bestPermalink = null;

                foreach (var (track, appearances) in trackMap.Values)
                {
                    // This path reads the publisher ISRC and album title from the JSON, so the
                    // full +0.25 ISRC bonus and a real album comparison can apply here.
                    double score = CalculateScore(
                        title, artistText, allArtistNames,
                        track.Value<string>("title") ?? "",
                        track["user"]?.Value<string>("username"),
                        track.Value<int>("duration") / 1000,
                        expectedDurationSeconds,
                        track["publisher_metadata"]?.Value<string>("isrc"),
                        isrc,
                        track.Value<int?>("playback_count"),
                        appearances,
                        fromIsrc: false,
                        expectedAlbum: expectedAlbum,
                        trackAlbum: track["publisher_metadata"]?.Value<string>("album_title"));

                    if (score > bestScore)
                    {
                        bestScore = score;
                        bestPermalink = track.Value<string>("permalink_url");
                    }
                    if (bestScore >= 1.05)
                        break;
                }

                if (string.IsNullOrEmpty(bestPermalink) || bestScore < 0.55)
                    return null;

                // Only the permalink of the best candidate was kept, so a second request fetches
                // the full Track; if it fails, the catch below returns null.
                return await _client.Tracks.GetAsync(bestPermalink);
            }
            catch (Exception e)
            {
                // Any failure, from the client ID lookup through the final fetch, is logged and
                // reported as no match.
                GarmeTo.Debugg.WriteLine("[SoundCloudMatcher] Squid fallback error: " + e.Message);
                return null;
            }
        }

        // -------------------------------------------------------
        //  Scoring
        // -------------------------------------------------------

        private double CalculateScore(
            string originalTitle,
            string artistText,
            List<string> allArtistNames,
            string trackTitle,
            string? uploaderUsername,
            int actualDurationSeconds,
            int expectedDurationSeconds,
            string? trackIsrc,
            string? expectedIsrc,
            int? playbackCount,
            int appearances,
            bool fromIsrc,
            string? expectedAlbum = null,
            string? trackAlbum = null)
        {
            // Primary weights totalling 0.95:
            //   Title similarity  : 0.40  (strongest identity signal)
            //   Artist overlap    : 0.30  (uploader can still be any artist in a collab)
            //   Duration          : 0.25  (cheap filter against wrong versions / non-audio clips)
            string uploaderNorm = MatcherUtils.Normalize(uploaderUsername ?? string.Empty);
            var expectedArtistsNorm = allArtistNames.Select(MatcherUtils.Normalize).ToList();

            // Example: a title similarity of 0.9 gives 0.36; with full artist overlap (0.30) and a
            // perfect duration (0.25) the base is 0.91 before adjustments.
            double titleScore = 0.40 * MatcherUtils.TitleSimilarity(originalTitle, trackTitle);
            // Only the single normalised uploader name is compared against the expected artists,
            // so a collab matches when the uploader is any one of them.
            double artistRaw = MatcherUtils.ArtistOverlap(new List<string> { uploaderNorm }, expectedArtistsNorm);
            double artistScore = 0.30 * artistRaw;
            double artistPenalty = MatcherUtils.ZeroArtistPenalty(artistRaw, expectedArtistsNorm);
            double durScore = 0.25 * MatcherUtils.DurationScore(actualDurationSeconds, expectedDurationSeconds);

            double total = titleScore + artistScore + artistPenalty + durScore;

            bool trackIsAlt = MatcherUtils.IsAltVariant(trackTitle, originalTitle);

            // An alternate-version title costs 0.30 and also blocks the ISRC bonus further down.
            if (trackIsAlt) total -= 0.30;

            // Extra hit for covers/remixes/any non-original uploader.
            if (MatcherUtils.IsCoverOrRemix(trackTitle, originalTitle, expectedArtistsNorm, uploaderNorm)) total -= 0.25;

            // Only the Squid path supplies a track album; the other callers leave trackAlbum null.
            total += MatcherUtils.AlbumScore(trackAlbum, expectedAlbum);

            // Use actual PlaybackCount when available
            if (playbackCount is >= 10000) total += 0.05;

            // Multi-query appearance boost — corroborating signal across search hits.
            total += MatcherUtils.AppearanceBoost(appearances);
            // ISRC agreement: cap it at +0.25; only apply when no alt-style signal is firing.
            bool isrcMatch = !string.IsNullOrWhiteSpace(trackIsrc)
                          && !string.IsNullOrWhiteSpace(expectedIsrc)
                          && string.Equals(trackIsrc.Trim(), expectedIsrc.Trim(), StringComparison.OrdinalIgnoreCase);

            // The ISRC bonus needs a non-alternate title and a total of at least 0.30, so an ISRC
            // alone cannot lift an unrelated track; if the later adjustments add nothing, the 0.91
            // example becomes 1.16 with a matching ISRC.
            if (!trackIsAlt && total >= 0.30)
            {
                if (isrcMatch) total += 0.25;
                else if (fromIsrc) total += 0.1;
            }

            // Penalties can push the total below zero; it is clamped at 0 so no score is negative.
            return Math.Max(0, total);
        }
    }
}
