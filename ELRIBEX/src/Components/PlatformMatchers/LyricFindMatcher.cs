/*
 * Finds the LyricFind catalog entry that best matches a known track; that entry carries ids for
 * other platforms. FindBestMatchAsync sends two queries concurrently through FetchTracksAsync and
 * merges the results by lfid, counting how many queries returned each track. It then tries a track
 * carrying the expected ISRC, accepted when that track scores at least 0.8 and is not an alternate
 * variant. Failing that, every candidate is scored and the best one is returned if it reaches
 * 0.55. CalculateScore reads durations converted by ParseDurationSeconds from mm:ss text.
 */
using System.Globalization;
using System.Net.Http;
using System.Text.Json.Serialization;
using JadShazamAPI.Components.New;
using JadShazamAPI.Shazam;
using GarmeTo;

namespace ELRIBEX.Components.PlatformMatchers;

public class LyricFindMatcher
{
    /// <summary>
    /// Read once when the type initializes, so culture changes later in the process are not picked
    /// up.
    /// </summary>
    private static readonly string Territory = CultureInfo.CurrentCulture.TwoLetterISOLanguageName;
    /// <summary>
    /// One user agent is chosen per process from a random key and sent both as the request header
    /// and as the useragent query parameter.
    /// </summary>
    private static readonly string UserAgent = UserAgents.GetUserAgentForKey(Random.Shared.Next().ToString());
    private const int ResultsPerQuery = 25;
    private const string BaseUrl = "https://lyrics.lyricfind.com/api/v1/search";
    private readonly DorrolixHttpClient _http;
    /// <summary>
    /// Holds the most recently constructed matcher, because each constructor call overwrites it.
    /// </summary>
    public static LyricFindMatcher Instance { get; private set; }

    public LyricFindMatcher()
    {
        _http = new DorrolixHttpClient();
        _http.GetHttpClient().DefaultRequestHeaders.UserAgent.ParseAdd(UserAgent);
        Instance = this;
    }

    /// <summary>
    /// Returns null when both searches come back empty or when no candidate reaches 0.55. ISRCs are
    /// compared after trimming and lower-casing both sides.
    /// </summary>
    public async Task<LyricFindTrack?> FindBestMatchAsync(string isrc, string title, ArtistIdentifier artists, int expectedDurationSeconds, string? albumName = null)
    {
        var artistText = string.IsNullOrWhiteSpace(artists.DisplayText) ? artists.GetCombinedNames() : artists.DisplayText;
        var allArtistNames = artists.Select(a => a.Name).ToList();

        // Concurrent queries
        var queries = new[] { $"{artistText} {title}", $"{title} {artistText}" };
        // FetchTracksAsync catches its own errors, so WhenAll yields one list per query.
        var tasks = queries.Select(FetchTracksAsync);
        var results = await Task.WhenAll(tasks);

        // Dedupe and count cross-query appearances
        var trackMap = new Dictionary<string, (LyricFindTrack Track, int Count)>();
        foreach (var tracks in results)
        {
            foreach (var t in tracks)
            {
                var lfid = t.Lfid;
                // Count is 1 for a track from one query and 2 for one found by both, and
                // AppearanceBoost later reads it. A duplicate lfid within one query also
                // increments it.
                if (!trackMap.TryGetValue(lfid, out var existing))
                    trackMap[lfid] = (t, 1);
                else
                    trackMap[lfid] = (existing.Track, existing.Count + 1);
            }
        }

        if (trackMap.Count == 0) return null;

        // Try ISRC direct match first - return if high confidence
        var isrcNorm = isrc?.ToLower().Trim() ?? string.Empty;
        if (!string.IsNullOrEmpty(isrcNorm))
        {
            // Among tracks listing the ISRC, the one seen by more queries wins, and ties keep
            // dictionary order.
            var isrcMatch = trackMap.Values
                .Where(v => v.Track.Isrcs?.Any(i => i.ToLower().Trim() == isrcNorm) == true)
                .OrderByDescending(v => v.Count)
                .Select(v => v.Track)
                .FirstOrDefault();

            if (isrcMatch != null)
            {
                // Scored with appearances forced to 2 and fromIsrc set, whatever its real count.
                var isrcScore = CalculateScore(
                    title, artistText, allArtistNames,
                    isrcMatch.Title, isrcMatch.Artist?.Name,
                    ParseDurationSeconds(isrcMatch.Duration), expectedDurationSeconds,
                    isrcMatch.Isrcs, isrc, isrcMatch.Album?.Title, albumName,
                    appearances: 2, fromIsrc: true);

                // This bar is stricter than the final 0.55 floor. A track that misses it still
                // competes in the fuzzy pass below.
                if (isrcScore >= 0.8 && !MatcherUtils.IsAltVariant(isrcMatch.Title, title))
                    return isrcMatch; // ISRC match with high confidence
            }
        }

        // Fuzzy scoring pass
        double bestScore = double.MinValue;
        LyricFindTrack? bestTrack = null;

        foreach (var (track, appearances) in trackMap.Values)
        {
            // An ISRC holder gets one extra appearance. For example, a track found by both queries
            // that also carries the ISRC is scored with 3.
            var isrcMatch = !string.IsNullOrEmpty(isrcNorm) &&
                            track.Isrcs != null &&
                            track.Isrcs.Any(i => i.ToLower().Trim() == isrcNorm);

            double score = CalculateScore(
                title, artistText, allArtistNames,
                track.Title, track.Artist?.Name,
                ParseDurationSeconds(track.Duration), expectedDurationSeconds,
                track.Isrcs, isrc,
                track.Album?.Title, albumName,
                appearances: isrcMatch ? appearances + 1 : appearances, // bonus for ISRC hit
                fromIsrc: isrcMatch);

            // Ties keep the earlier track, and the loop stops once the best score reaches 1.05,
            // leaving later tracks unscored.
            if (score > bestScore)
            {
                bestScore = score;
                bestTrack = track;
            }

            // Early exit on high-confidence hit
            if (bestScore >= 1.05) break;
        }

        if (bestTrack == null || bestScore < 0.55) return null;
        return bestTrack;
    }

    private async Task<List<LyricFindTrack>> FetchTracksAsync(string query)
    {
        var results = new List<LyricFindTrack>();

        try
        {
            var encoded = Uri.EscapeDataString(query);
            // limit caps each query at 25 tracks, and output=json selects the body parsed below.
            var url = $"{BaseUrl}?reqtype=default&territory={Territory}&searchtype=track" +
                      $"&all={encoded}&alltracks=no&limit={ResultsPerQuery}&output=json" +
                      $"&useragent={Uri.EscapeDataString(UserAgent)}";

            var apiString = await _http.GET(url).SendAndReadAsync();
            // Any failure while sending, reading or parsing is caught below and leaves the list
            // empty.
            var resp = Newtonsoft.Json.JsonConvert.DeserializeObject<LyricFindResponse>(apiString);

            if (resp?.Tracks != null)
                results.AddRange(resp.Tracks);
        }
        catch
        {
        }

        return results;
    }

    /// <summary>
    /// Uses the iTunes weighting for title (×0.35), duration (×0.30), artist overlap (×0.20) and
    /// names in the title (×0.10). It adds an appearance boost and a 0.25 cover or remix penalty,
    /// and has no single/EP or compilation terms.
    /// </summary>
    private double CalculateScore(
        string originalTitle,
        string artistText,
        List<string> allArtistNames,
        string? trackTitle,
        string? artistName,
        int actualDurationSeconds,
        int expectedDurationSeconds,
        List<string>? trackIsrcs,
        string? expectedIsrc,
        string? trackAlbumName,
        string? expectedAlbumName,
        int appearances,
        bool fromIsrc)
    {
        trackTitle ??= string.Empty;
        var normTrack = MatcherUtils.Normalize(trackTitle);
        var normArtist = MatcherUtils.Normalize(artistName ?? string.Empty);
        var normalizedArtists = allArtistNames.Select(MatcherUtils.Normalize).ToList();

        var tSim = MatcherUtils.TitleSimilarity(originalTitle, trackTitle);
        var artistScore = (double)normalizedArtists.Count(a => normTrack.Contains(a))
                          / Math.Max(1, allArtistNames.Count) * 0.10;
        var artistOverlap = MatcherUtils.ArtistOverlap(
            new List<string> { artistName ?? string.Empty }, normalizedArtists);
        var artistBonus = artistOverlap * 0.20;

        var durScore = MatcherUtils.DurationScore(actualDurationSeconds, expectedDurationSeconds);
        bool isAlt = MatcherUtils.IsAltVariant(trackTitle, originalTitle);
        var isrcNorm = expectedIsrc?.ToLower().Trim() ?? string.Empty;
        // A track listing the expected ISRC earns 0.15. Only fromIsrc without such a listing earns
        // 0.10, and alternate variants earn nothing. The two never add up, so the maximum stays
        // 0.15.
        double isrcBonus = (trackIsrcs != null && !string.IsNullOrWhiteSpace(expectedIsrc)
                            && trackIsrcs.Any(i => i.ToLower().Trim() == isrcNorm)
                            && !isAlt) ? 0.15 : (fromIsrc && !isAlt) ? 0.10 : 0;

        double altPenalty = isAlt ? -0.30 : 0;
        var zeroArtistPenalty = MatcherUtils.ZeroArtistPenalty(artistOverlap, normalizedArtists);
        var originalBonus = MatcherUtils.OriginalReleaseBonus(trackAlbumName, trackTitle);
        var albumScore = MatcherUtils.AlbumScore(trackAlbumName, expectedAlbumName);
        // Applied when MatcherUtils judges the candidate a cover or remix, given the title and
        // both the expected and the actual artist names.
        var coverPenalty = MatcherUtils.IsCoverOrRemix(trackTitle, originalTitle, normalizedArtists, normArtist) ? -0.25 : 0;
        var appearanceBoost = (double)MatcherUtils.AppearanceBoost(appearances);

        return tSim * 0.35 +
               durScore * 0.30 +
               artistBonus +
               artistScore +
               isrcBonus +
               originalBonus +
               albumScore +
               appearanceBoost +
               coverPenalty +
               altPenalty +
               zeroArtistPenalty;
    }

    /// <summary>
    /// Parses mm:ss, so "4:09" gives 4 × 60 + 9 = 249. Blank text, other shapes such as h:mm:ss and
    /// non-numeric parts all give 0.
    /// </summary>
    private static int ParseDurationSeconds(string? duration)
    {
        if (string.IsNullOrWhiteSpace(duration)) return 0;
        var parts = duration.Split(':');
        if (parts.Length == 2 &&
            int.TryParse(parts[0], out var mm) &&
            int.TryParse(parts[1], out var ss))
            return mm * 60 + ss;
        return 0;
    }
}

/// <summary>
/// Spotify is a string id while Deezer and Apple are numeric, and LyricFindLinkGetter inserts each
/// one directly into a platform URL.
/// </summary>
public class LyricFindTrack
{
    [JsonPropertyName("lfid")] public string Lfid { get; set; } = string.Empty;
    [JsonPropertyName("title")] public string Title { get; set; } = string.Empty;
    [JsonPropertyName("duration")] public string? Duration { get; set; }
    [JsonPropertyName("isrcs")] public List<string>? Isrcs { get; set; }
    [JsonPropertyName("spotify")] public string? Spotify { get; set; }
    [JsonPropertyName("deezer")] public long? Deezer { get; set; }
    [JsonPropertyName("apple")] public long? Apple { get; set; }
    [JsonPropertyName("lyricfind_url")] public string? LyricfindUrl { get; set; }
    [JsonPropertyName("artist")] public LyricFindArtist? Artist { get; set; }
    [JsonPropertyName("artists")] public List<LyricFindArtistEntry>? Artists { get; set; }
    [JsonPropertyName("album")] public LyricFindAlbum? Album { get; set; }
}

public class LyricFindAlbum
{
    [JsonPropertyName("title")] public string Title { get; set; } = string.Empty;
    [JsonPropertyName("releaseYear")] public int? ReleaseYear { get; set; }
}

public class LyricFindArtist
{
    [JsonPropertyName("name")] public string Name { get; set; } = string.Empty;
}

public class LyricFindArtistEntry
{
    [JsonPropertyName("name")] public string Name { get; set; } = string.Empty;
    [JsonPropertyName("is_primary")] public bool IsPrimary { get; set; }
}

/// <summary>
/// Search body. A null Tracks list contributes no candidates.
/// </summary>
public class LyricFindResponse
{
    [JsonPropertyName("tracks")] public List<LyricFindTrack>? Tracks { get; set; }
    [JsonPropertyName("totalresults")] public int TotalResults { get; set; }
}
