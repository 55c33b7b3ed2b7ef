/*
 * Finds the Spotify track that best matches a recognised song, using SpotifyExplode search plus
 * two external ISRC lookup endpoints. FindBestMatchAsync first tries an isrc: search, then the
 * first lookup endpoint, then the second, and returns the first of these that yields a track. Only
 * if all of them fail does it run two free-text searches in parallel, merge duplicate results and
 * pick the highest-scoring candidate. Every scored list is ranked by CalculateScore, which blends
 * weighted title, artist and duration similarity from MatcherUtils with penalties and bonuses.
 * ISRC-based paths need a score of 0.80 and free text needs 0.55, and search and lookup failures
 * come back as null or an empty list rather than an exception.
 */
using JadShazamAPI.Components.New;
using GarmeTo;
using Newtonsoft.Json;
using SpotifyExplode;
using SpotifyExplode.Search;
using SpotifyExplode.Tracks;
using System;
using System.Collections.Generic;

namespace ELRIBEX.Components.PlatformMatchers
{
    public class SpotifyMatcher
    {
        /// <summary>
        /// One SpotifyExplode client per matcher, reused for every search this instance makes.
        /// </summary>
        private readonly SpotifyClient _client;
        /// <summary>
        /// Page size for each search, so the two free-text queries return at most 20 results, fewer
        /// after duplicates merge.
        /// </summary>
        private const int ResultsPerQuery = 10;

        public SpotifyMatcher()
        {
            _client = new SpotifyClient();
        }

        public async Task<Track?> FindBestMatchAsync(
            string? isrc,
            string title,
            ArtistIdentifier artists,
            long expectedDurationMs,
            string? expectedAlbum = null)
        {
            // A blank display text falls back to the combined names, so the query strings always
            // carry some artist text; allArtistNames keeps each name separately for overlap
            // scoring.
            var artistText = string.IsNullOrWhiteSpace(artists.DisplayText)
                ? artists.GetCombinedNames()
                : artists.DisplayText;

            var allArtistNames = artists.Select(a => a.Name).ToList();

            // The ISRC steps run only when an ISRC is given, each in turn, and the first non-null
            // result wins, so a hit in an earlier step skips the remaining network calls.
            if (!string.IsNullOrWhiteSpace(isrc))
            {
                var isrcResult = await TryIsrcMatchAsync(isrc!, title, artistText, allArtistNames, expectedDurationMs, expectedAlbum);
                if (isrcResult != null) return isrcResult;

                // This result is accepted on an artist check alone, without CalculateScore or the
                // 0.80 threshold the other ISRC steps use.
                var bbResult = await BeatBoostMedia(isrc!, title, artistText, allArtistNames);
                if (bbResult != null) return bbResult;

                var leakedResult = await CheckLeakedSpotify(isrc!, title, artistText, allArtistNames, expectedDurationMs, expectedAlbum);
                if (leakedResult != null) return leakedResult;
            }

            // Two phrasings of the same search, the second with field filters; a track returned by
            // both gets Appearances 2, which AppearanceBoost can reward.
            var queries = new[]
            {
                $"{artistText} {title}",
                $"track:{title} artist:{artistText}",
            };

            // Both searches run concurrently, and FetchTracksAsync never throws, so one failed
            // query only contributes an empty list.
            var tasks = queries.Select(FetchTracksAsync);
            var allLists = await Task.WhenAll(tasks);

            // Keyed by the track id string so a track found by both queries is scored once,
            // keeping the first instance seen and counting how many lists contained it.
            var seen = new Dictionary<string, (Track Track, int Appearances)>();
            foreach (var list in allLists)
                foreach (var item in list)
                {
                    var key = item.Id.ToString();
                    if (!seen.TryGetValue(key, out var entry))
                        seen[key] = (item, 1);
                    else
                        seen[key] = (entry.Track, entry.Appearances + 1);
                }

            if (seen.Count == 0) return null;

            // Starting at MinValue means the first candidate is always selected, even with a score
            // of 0, until a higher one appears.
            double selectedScore = double.MinValue;
            Track? selected = null;

            foreach (var (bestItem, appearances) in seen.Values)
            {
                var score = CalculateScore(
                    title, artistText, allArtistNames,
                    bestItem.Title,
                    bestItem.Artists?.Select(a => a.Name).ToList() ?? new List<string>(),
                    expectedDurationMs,
                    bestItem.DurationMs,
                    bestItem.ExternalIds?.IsrcCode,
                    bestItem.Popularity,
                    bestItem.Explicit,
                    appearances,
                    fromIsrc: false,
                    expectedAlbum: expectedAlbum,
                    trackAlbum: bestItem.Album?.Name);

                if (score > selectedScore)
                {
                    selectedScore = score;
                    selected = bestItem;

                }

                // Stops scanning once the best score so far reaches 1.05, so the remaining
                // candidates are not scored even if one would score higher.
                if (selectedScore >= 1.05) break;
            }

            // Example: a best score of 0.50 returns null, while 0.55 passes.
            if (selected == null || selectedScore < 0.55) return null;
            return selected;
        }



        /// <summary>
        /// Asks an external ISRC lookup endpoint for a track link and turns it into a Track that
        /// carries only Id, so callers get no title, artists or duration from this path. Returns
        /// null on an empty link, an artist mismatch, an unreadable link or any exception.
        /// </summary>
        private async Task<Track?> BeatBoostMedia(
            string isrc,
            string title,
            string artistText,
            List<string> allArtistNames)
        {
            try
            {
                var result = await GarmeTo.DorrolixHttp
                    .GET("https://isrcfinder.beatboostmedia.com/get_isrc.php")
                    .AddSearchParameter("isrc", isrc)
                    .SendAndReadAsync();

                var response = JsonConvert.DeserializeObject<BeatBoostResponse>(result);

                if (string.IsNullOrEmpty(response?.link)) return null;

                // The artist check runs only when both the response and the caller have artist
                // names; otherwise the link is accepted unchecked. Only an overlap of exactly 0
                // rejects it, so any nonzero overlap passes.
                if (!string.IsNullOrWhiteSpace(response.artist) && allArtistNames.Count > 0)
                {
                    var bbArtistNorm = MatcherUtils.Normalize(response.artist);
                    var localNorms = allArtistNames
                        .Select(MatcherUtils.Normalize)
                        .ToList();

                    double overlap = MatcherUtils.ArtistOverlap(
                        new List<string> { bbArtistNorm },
                        localNorms);

                    if (overlap == 0.0)
                    {
                        return null;
                    }
                }

                // TryParse gives null for a link it cannot read as a track id, and an empty id is
                // rejected as well.
                var trackId = TrackId.TryParse(response.link);
                if (trackId != null)
                {
                    if (!string.IsNullOrEmpty(trackId.Value.Value))
                    {
                        return new Track
                        {
                            Id = trackId.Value.Value
                        };
                    }
                }
            }
            catch (Exception)
            {
            }

            return null;
        }

        /// <summary>
        /// Queries a second ISRC lookup endpoint, scores every returned item with fromIsrc true and
        /// appearances 1, and returns a Track holding only the best item's id when it scores at
        /// least 0.80. Any exception, including one thrown while reading an item during scoring,
        /// makes the whole lookup return null.
        /// </summary>
        private async Task<Track?> CheckLeakedSpotify(
            string isrc,
            string title,
            string artistText,
            List<string> allArtistNames,
            long expectedDurationMs,
            string? expectedAlbum = null)
        {
            try
            {
                var result = await GarmeTo.DorrolixHttp
                    .GET("https://spotify.checkleaked.cc/api/spotify/isrc_lookup")
                    .AddSearchParameter("isrc", isrc)
                    .SendAndReadAsync();

                var response = JsonConvert.DeserializeObject<CheckLeakedSpotifyResponse.Root>(result);

                // A reply without tracks or items, or with an empty items list, ends the lookup
                // before any scoring.
                if (response?.tracks?.items is null)
                    return null;

                if (!response.tracks.items.Any())
                    return null;

                double bestScore = double.MinValue;
                CheckLeakedSpotifyResponse.Item? best = null;

                foreach (var item in response.tracks.items)
                {
                    var score = CalculateScore(
                        title,
                        artistText,
                        allArtistNames,
                        item.name,
                        item.artists.Select(x => x.name).ToList(),
                        expectedDurationMs,
                        item.duration_ms,
                        item.external_ids?.isrc,
                        item.popularity,
                        item.@explicit,
                        1,
                        fromIsrc: true,
                        expectedAlbum: expectedAlbum,
                        trackAlbum: item.album?.name);

                    if (score > bestScore)
                    {
                        bestScore = score;
                        best = item;
                    }
                }

                // A non-empty id is required as well as the threshold, because the returned Track
                // carries nothing else.
                if (best != null && bestScore >= 0.80 && !String.IsNullOrEmpty(best.id))
                {
                    return new Track
                    {
                        Id = best.id
                    };
                }
            }
            catch (Exception)
            {
            }

            return null;
        }

        /// <summary>
        /// Searches isrc:&lt;code&gt; and keeps the best-scoring result only if it reaches 0.80.
        /// With fromIsrc true, a non-alternate candidate whose raw score is at least 0.30 gains
        /// 0.25, so it passes once its raw score is 0.55, the same bar as free text; an alternate
        /// variant gets no bonus and must reach 0.80 by itself.
        /// </summary>
        private async Task<Track?> TryIsrcMatchAsync(
        string isrc,
        string title,
        string artistText,
        List<string> allArtistNames,
        long expectedDurationMs,
        string? expectedAlbum = null
        )
        {
            var query = $"isrc:{isrc}";
            var results = await FetchTracksAsync(query);

            if (results.Count == 0) return null;

            double bestScore = double.MinValue;
            Track? best = null;

            foreach (var item in results)
            {
                var score = CalculateScore(
                    title,
                    artistText,
                    allArtistNames,
                    item.Title,
                    item.Artists?.Select(a => a.Name).ToList() ?? new List<string>(),
                    expectedDurationMs,
                    item.DurationMs,
                    item.ExternalIds?.IsrcCode,
                    item.Popularity,
                    item.Explicit,
                    appearances: 1,
                    fromIsrc: true,
                    expectedAlbum: expectedAlbum,
                    trackAlbum: item.Album?.Name);

                if (score > bestScore)
                {
                    bestScore = score;
                    best = item;
                }
            }

            if (best == null || bestScore < 0.80) return null;
            return best;
        }

        /// <summary>
        /// Returns up to ResultsPerQuery results from offset 0, or an empty list on any exception,
        /// so callers never see search failures.
        /// </summary>
        private async Task<List<TrackSearchResult>> FetchTracksAsync(string query)
        {
            try
            {
                return await _client.Search.GetTracksAsync(query, 0, ResultsPerQuery);
            }
            catch (Exception)
            {
                return new List<TrackSearchResult>();
            }
        }

        /// <summary>
        /// Title is weighted 0.4, artist overlap 0.3 and duration 0.25; penalties and bonuses are
        /// then added and the total is floored at 0. Example: if title similarity, artist overlap
        /// and duration score are all 1 and the zero-artist term is 0, the base is 0.95; popularity
        /// 70 adds 0.05 for 1.0, and a non-alternate ISRC result then gets 0.25 more, making 1.25.
        /// </summary>
        private double CalculateScore(
            string originalTitle,
            string artistText,
            List<string> allArtistNames,
            string spotifyTitle,
            List<string> spotifyArtists,
            long expectedDurationMs,
            long actualDurationMs,
            string? trackIsrc,
            int popularity,
            bool isExplicit,
            int appearances,
            bool fromIsrc,
            string? expectedAlbum = null,
            string? trackAlbum = null
        )
        {
            var normalizedArtists = allArtistNames.Select(MatcherUtils.Normalize).ToList();
            var normalizedSpotify = spotifyArtists.Select(MatcherUtils.Normalize).ToList();

            double titleScore = 0.4 * MatcherUtils.TitleSimilarity(originalTitle, spotifyTitle);
            double artistScore = MatcherUtils.ArtistOverlap(normalizedSpotify, normalizedArtists);
            double shazamArtistScore = 0.3 * artistScore;
            // Added unweighted; its value comes from MatcherUtils and depends on the raw overlap
            // and on the caller's artist list.
            double zeroArtistPenalty = MatcherUtils.ZeroArtistPenalty(artistScore, normalizedArtists);
            // Milliseconds become whole seconds by truncation before comparison; for example,
            // 215999 ms becomes 215 s.
            double durationScore = 0.25 * MatcherUtils.DurationScore(
                actualSeconds: (int)(actualDurationMs / 1000),
                expectedSeconds: (int)(expectedDurationMs / 1000));

            double score = titleScore + shazamArtistScore + zeroArtistPenalty + durationScore;

            // Alternate variants lose 0.30 here and are also barred from the ISRC bonus below.
            bool isAlt = MatcherUtils.IsAltVariant(spotifyTitle, originalTitle);
            if (isAlt) score -= 0.30;

            if (MatcherUtils.IsCoverOrRemix(spotifyTitle, originalTitle, normalizedSpotify, normalizedArtists))
                score -= 0.25;

            score += MatcherUtils.AlbumScore(trackAlbum, expectedAlbum);
            score += MatcherUtils.OriginalReleaseBonus(trackAlbum, spotifyTitle);
            score += popularity >= 60 ? 0.05 : 0.0;
            score += MatcherUtils.AppearanceBoost(appearances);

            // The 0.30 floor keeps the ISRC bonus from lifting a weak candidate, and it is checked
            // after every other adjustment.
            if (fromIsrc && !isAlt && score >= 0.30) score += 0.25;

            // Flooring at 0 means heavy penalties never produce a negative score.
            return Math.Max(0.0, score);
        }

        /// <summary>
        /// Newtonsoft.Json fills these public fields from the first lookup endpoint's reply; only
        /// artist and link are read.
        /// </summary>
        private class BeatBoostResponse
        {
            public string type;
            public string artist;
            public string image;
            public string preview;
            public string isrc;
            public string upc;
            public string link;
        }

        /// <summary>
        /// Newtonsoft.Json model of the second lookup endpoint's reply. Root.tracks.items holds the
        /// candidates, and scoring reads only name, artists, duration_ms, external_ids, popularity,
        /// explicit, album.name and id.
        /// </summary>
        public class CheckLeakedSpotifyResponse
        {
            public class Album
            {
                public string album_type { get; set; }
                public List<Artist> artists { get; set; }
                public List<string> available_markets { get; set; }
                public ExternalUrls external_urls { get; set; }
                public string href { get; set; }
                public string id { get; set; }
                public List<Image> images { get; set; }
                public bool is_playable { get; set; }
                public string name { get; set; }
                public string release_date { get; set; }
                public string release_date_precision { get; set; }
                public int total_tracks { get; set; }
                public string type { get; set; }
                public string uri { get; set; }
            }

            public class Artist
            {
                public ExternalUrls external_urls { get; set; }
                public string href { get; set; }
                public string id { get; set; }
                public string name { get; set; }
                public string type { get; set; }
                public string uri { get; set; }
            }

            public class ExternalIds
            {
                public string isrc { get; set; }
            }

            public class ExternalUrls
            {
                public string spotify { get; set; }
                public string isrc { get; set; }
            }

            public class Image
            {
                public int height { get; set; }
                public int width { get; set; }
                public string url { get; set; }
            }

            public class Item
            {
                public Album album { get; set; }
                public List<Artist> artists { get; set; }
                public List<string> available_markets { get; set; }
                public int disc_number { get; set; }
                public int duration_ms { get; set; }
                /// <summary>
                /// The verbatim prefix lets the C# keyword serve as a property name, and the
                /// attribute binds it to the JSON key explicit.
                /// </summary>
                [JsonProperty("explicit")]
                public bool @explicit { get; set; }
                public ExternalIds external_ids { get; set; }
                public ExternalUrls external_urls { get; set; }
                public string href { get; set; }
                public string id { get; set; }
                public bool is_local { get; set; }
                public bool is_playable { get; set; }
                public string name { get; set; }
                public int popularity { get; set; }
                public string preview_url { get; set; }
                public int track_number { get; set; }
                public string type { get; set; }
                public string uri { get; set; }
            }

            public class Root
            {
                public Tracks tracks { get; set; }
            }

            public class Tracks
            {
                public string href { get; set; }
                public int limit { get; set; }
                public object next { get; set; }
                public int offset { get; set; }
                public object previous { get; set; }
                public int total { get; set; }
                public List<Item> items { get; set; }
            }
        }
    }
}
