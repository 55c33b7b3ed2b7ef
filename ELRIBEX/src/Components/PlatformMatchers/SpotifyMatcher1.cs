/*
 * Finds the best Spotify track for a recognised song by calling the Spotify Web API search
 * endpoint directly with a bearer token. GetOrRefreshTokenAsync fetches the token from a token
 * service, caches it and installs it as the default Authorization header; FetchTracksAsync asks
 * for the token before every search and returns an empty list if it cannot get one.
 * FindBestMatchAsync tries a single isrc: search first, then two concurrent free-text searches,
 * merges duplicates by id and ranks the candidates with CalculateScore, which uses the same
 * weights and thresholds as SpotifyMatcher. The System.Text.Json models at the end describe the
 * token reply and the search fields that scoring reads.
 */
using JadShazamAPI.Components.New;
using GarmeTo;
using Newtonsoft.Json;
using System.Text.Json.Serialization;

namespace ELRIBEX.Components.PlatformMatchers
{
    public class SpotifyMatcher1
    {
        private const string SpotifySearchUrl = "https://api.spotify.com/v1/search";

        /// <summary>
        /// Used for both the token request and the searches; GetOrRefreshTokenAsync writes the
        /// bearer header onto the HttpClient this object exposes.
        /// </summary>
        private readonly DorrolixHttpClient _http;
        private const int ResultsPerQuery = 10;

        /// <summary>
        /// Cached token and its adjusted expiry; with a null token and an expiry of MinValue, the
        /// first call always fetches.
        /// </summary>
        private string? _accessToken;
        private DateTime _tokenExpiry = DateTime.MinValue;

        private const string SpotifyGetTokenUrl = "https://token-service.example/functions/v1/spotify-token";

        public SpotifyMatcher1()
        {
            _http = new DorrolixHttpClient();
        }

        /// <summary>
        /// Hands out the client only once a token is available, and returns null if one cannot be
        /// obtained.
        /// </summary>
        public async Task<DorrolixHttpClient?> GetClient()
        {
            var token = await GetOrRefreshTokenAsync();
            if (token == null) return null;

            return _http;
        }

        /// <summary>
        /// Reuses the cached token until 10 seconds before the stored expiry. The stored expiry is
        /// already expires_in minus 60 seconds, so a token with expires_in 3600 is reused for 3530
        /// seconds and then refreshed. Any failure, including a non-success status rejected by
        /// EnsureSuccessStatusCode, returns null.
        /// </summary>
        private async Task<string?> GetOrRefreshTokenAsync()
        {
            if (_accessToken != null && DateTime.UtcNow < _tokenExpiry - TimeSpan.FromSeconds(10))
                return _accessToken;

            try
            {
                // POST with no body; the reply is read as SpotifyTokenResponse.
                var response = await _http.GetHttpClient().PostAsync(SpotifyGetTokenUrl, null);
                response.EnsureSuccessStatusCode();

                var json = await response.Content.ReadAsStringAsync();
                var data = System.Text.Json.JsonSerializer.Deserialize<SpotifyTokenResponse>(json);

                if (data?.AccessToken == null) return null;

                _accessToken = data.AccessToken;
                // An expires_in below 60 puts the stored expiry in the past, so the next call
                // fetches a new token again.
                _tokenExpiry = DateTime.UtcNow.AddSeconds(data.ExpiresIn - 60);

                _http.GetHttpClient().DefaultRequestHeaders.Authorization =
                    new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", _accessToken);

                return _accessToken;
            }
            catch
            {
                return null;
            }
        }

        public async Task<SpotifyWebTrack?> FindBestMatchAsync(
            string? isrc,
            string title,
            ArtistIdentifier artists,
            long expectedDurationMs,
            string? expectedAlbum = null)
        {
            var artistText = string.IsNullOrWhiteSpace(artists.DisplayText)
                ? artists.GetCombinedNames()
                : artists.DisplayText;

            var allArtistNames = artists.Select(a => a.Name).ToList();

            if (!string.IsNullOrWhiteSpace(isrc))
            {
              var result = await TryIsrcMatchAsync(isrc!, title, artistText, allArtistNames, expectedDurationMs);
              if (result != null) return result;
            }

            // The same two phrasings as SpotifyMatcher; a track found by both gets Appearances 2.
            var queries = new[]
            {
                $"{artistText} {title}",
                $"track:{title} artist:{artistText}",
            };

            var tasks = queries.Select(q => FetchTracksAsync(q, ResultsPerQuery));

            var allLists = await Task.WhenAll(tasks);
            // Keyed by the API id, so items that lack one keep the default empty string and
            // collapse into a single entry.
            var seen = new Dictionary<string, (SpotifyWebTrack Track, int Appearances)>();

            foreach (var list in allLists)
            {
                foreach (var item in list)
                {
                    if (!seen.TryGetValue(item.Id, out var entry))
                        seen[item.Id] = (item, 1);
                    else
                        seen[item.Id] = (entry.Track, entry.Appearances + 1);
                }
            }

            if (seen.Count == 0) return null;

            double selectedScore = double.MinValue;
            SpotifyWebTrack? selected = null;

            foreach (var (bestItem, appearances) in seen.Values)
            {
                var score = CalculateScore(
                    title,
                    artistText,
                    allArtistNames,
                    bestItem.Name,
                    bestItem.Artists?.Select(a => a.Name).ToList() ?? new List<string>(),
                    expectedDurationMs,
                    bestItem.DurationMs,
                    bestItem.ExternalIds?.Isrc,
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

                // Early exit at 1.05 leaves the later candidates unscored.
                if (selectedScore >= 1.05)
                    break;
            }

            if (selected == null || selectedScore < 0.55)
                return null;

            return selected;
        }


        /// <summary>
        /// Asks for only one result for the isrc: query. That track must reach 0.80, counting the
        /// 0.25 ISRC bonus it gets when it is not an alternate variant and already scores 0.30.
        /// </summary>
        private async Task<SpotifyWebTrack?> TryIsrcMatchAsync(
            string isrc,
            string title,
            string artistText,
            List<string> allArtistNames,
            long expectedDurationMs,
            string? expectedAlbum = null
        )
        {
            var query = $"isrc:{isrc}";
            var tracks = await FetchTracksAsync(query, 1);
            if (tracks.Count == 0) return null;

            double bestScore = double.MinValue;
            SpotifyWebTrack? best = null;

            foreach (var item in tracks)
            {
                var score = CalculateScore(
                    title,
                    artistText,
                    allArtistNames,
                    item.Name,
                    item.Artists?.Select(a => a.Name).ToList() ?? new List<string>(),
                    expectedDurationMs,
                    item.DurationMs,
                    item.ExternalIds?.Isrc,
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

            if (best == null || bestScore < 0.8)
                return null;

            return best;
        }


        /// <summary>
        /// Gets the token first, so any search may trigger a refresh. A missing token, any
        /// exception or a reply without tracks.items all give an empty list. The whole query is
        /// percent-encoded with Uri.EscapeDataString, so filters such as isrc: and track: travel
        /// inside the single q value.
        /// </summary>
        private async Task<List<SpotifyWebTrack>> FetchTracksAsync(string query, int limit = 10)
        {
            var token = await GetOrRefreshTokenAsync();
            if (token == null)
            {
                return new List<SpotifyWebTrack>();
            }

            try
            {
                var encodedQuery = Uri.EscapeDataString(query);
                var url = $"{SpotifySearchUrl}?q={encodedQuery}&type=track&limit={limit}";

                string responseBody = await _http.GET(url).SendAndReadAsync();

                var result = System.Text.Json.JsonSerializer.Deserialize<SpotifySearchResponse>(responseBody);
                return result?.Tracks?.Items ?? new List<SpotifyWebTrack>();
            }
            catch
            {
                return new List<SpotifyWebTrack>();
            }
        }


        /// <summary>
        /// Same formula as SpotifyMatcher.CalculateScore: 0.4 title, 0.3 artist overlap, 0.25
        /// duration and an unweighted zero-artist term. It then subtracts 0.30 for an alternate
        /// variant and 0.25 for a cover or remix, and adds the album, original-release, popularity
        /// (0.05 at 60 or more) and appearance terms. A non-alternate ISRC result already at 0.30
        /// gets 0.25 more, and the total is floored at 0.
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
            string? trackAlbum = null)
        {
            var normalizedArtists = allArtistNames.Select(MatcherUtils.Normalize).ToList();
            var normalizedSpotify = spotifyArtists.Select(MatcherUtils.Normalize).ToList();

            double titleScore = 0.4 * MatcherUtils.TitleSimilarity(originalTitle, spotifyTitle);
            double artistScore = MatcherUtils.ArtistOverlap(normalizedSpotify, normalizedArtists);
            double shazamArtistScore = 0.3 * artistScore;
            double zeroArtistPenalty = MatcherUtils.ZeroArtistPenalty(artistScore, normalizedArtists);
            double durationScore = 0.25 * MatcherUtils.DurationScore(
                actualSeconds: (int)(actualDurationMs / 1000),
                expectedSeconds: (int)(expectedDurationMs / 1000));

            double score = titleScore + shazamArtistScore + zeroArtistPenalty + durationScore;

            bool isAlt = MatcherUtils.IsAltVariant(spotifyTitle, originalTitle);
            if (isAlt) score -= 0.30;

            if (MatcherUtils.IsCoverOrRemix(spotifyTitle, originalTitle, normalizedSpotify, normalizedArtists))
                score -= 0.25;

            score += MatcherUtils.AlbumScore(trackAlbum, expectedAlbum);
            score += MatcherUtils.OriginalReleaseBonus(trackAlbum, spotifyTitle);
            score += popularity >= 60 ? 0.05 : 0.0;
            score += MatcherUtils.AppearanceBoost(appearances);

            if (fromIsrc && !isAlt && score >= 0.30) score += 0.25;

            return Math.Max(0.0, score);
        }
    }

    /// <summary>
    /// Token service reply, read with System.Text.Json, so JsonPropertyName rather than a
    /// Newtonsoft attribute maps the snake_case keys.
    /// </summary>
    public class SpotifyTokenResponse
    {
        [JsonPropertyName("access_token")]
        public string? AccessToken { get; set; }

        [JsonPropertyName("expires_in")]
        public int ExpiresIn { get; set; }
    }

    public class SpotifySearchResponse
    {
        [JsonPropertyName("tracks")]
        public SpotifyTrackPage? Tracks { get; set; }
    }

    public class SpotifyTrackPage
    {
        [JsonPropertyName("items")]
        public List<SpotifyWebTrack>? Items { get; set; }
    }

    /// <summary>
    /// Partial Spotify Web API track object with only the fields that scoring and callers use;
    /// strings missing from the JSON default to empty rather than null.
    /// </summary>
    public class SpotifyWebTrack
    {
        [JsonPropertyName("id")]
        public string Id { get; set; } = string.Empty;

        [JsonPropertyName("name")]
        public string Name { get; set; } = string.Empty;

        [JsonPropertyName("duration_ms")]
        public long DurationMs { get; set; }

        [JsonPropertyName("popularity")]
        public int Popularity { get; set; }

        [JsonPropertyName("explicit")]
        public bool Explicit { get; set; }

        [JsonPropertyName("artists")]
        public List<SpotifyWebArtist>? Artists { get; set; }

        [JsonPropertyName("external_ids")]
        public SpotifyWebExternalIds? ExternalIds { get; set; }

        [JsonPropertyName("album")]
        public SpotifyWebAlbum? Album { get; set; }

        /// <summary>
        /// Web player link derived from Id, not read from the JSON.
        /// </summary>
        public string Url => $"https://open.spotify.com/track/{Id}";
    }

    public class SpotifyWebAlbum
    {
        [JsonPropertyName("name")]
        public string Name { get; set; } = string.Empty;
    }

    public class SpotifyWebArtist
    {
        [JsonPropertyName("name")]
        public string Name { get; set; } = string.Empty;
    }

    public class SpotifyWebExternalIds
    {
        [JsonPropertyName("isrc")]
        public string? Isrc { get; set; }
    }
}
