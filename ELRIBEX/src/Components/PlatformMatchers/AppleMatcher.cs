/*
 * Finds the Apple Music or iTunes catalog entry that best matches a known track.
 * FindBestMatchAsync first tries an Apple Music lookup by ISRC and returns that hit with score
 * 1.0, unless its title reads as an alternate variant of the requested one. Otherwise it runs two
 * iTunes Search queries at once through FetchTracksAsync: one with the artist first and one with
 * the title first. It merges the song results by track id and scores each with CalculateScore. The
 * best candidate is returned only if it reaches 0.55, else null, and lookup or search failures are
 * swallowed rather than thrown.
 */
using JadShazamAPI.Components.New;
using JadShazamAPI.Components.New.Getters;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json.Serialization;

namespace ELRIBEX.Components.PlatformMatchers;

public class AppleMatcher
{
    /// <summary>
    /// Shared by every search this instance sends, so the header and timeout set in the constructor
    /// apply to all of them.
    /// </summary>
    private readonly HttpClient _http;
    /// <summary>
    /// Sent as the limit parameter, so each query yields at most 10 tracks and the merged set holds
    /// at most 20.
    /// </summary>
    private const int ResultsPerQuery = 10;
    private const string SearchUrl = "https://itunes.apple.com/search";

    public AppleMatcher()
    {
        _http = new HttpClient();
        _http.DefaultRequestHeaders.Add("User-Agent", "Mozilla/5.0");
        // A request running past six seconds is cancelled, and FetchTracksAsync turns that into an
        // empty list for that query.
        _http.Timeout = TimeSpan.FromSeconds(6);
    }

    
    /// <summary>
    /// The ISRC path skips scoring entirely, which is why its Score is fixed at 1.0.
    /// </summary>
    public async Task<ItunesTrackResult?> FindBestMatchAsync(
        string isrc,
        string title,
        ArtistIdentifier artists,
        int expectedDurationSeconds,
        string? expectedAlbum = null,
        CancellationToken cancellationToken = default)
    {
        // DisplayText is preferred as search text and combined names are the fallback when it is
        // blank, while scoring compares the individual names in allArtistNames.
        var artistText = string.IsNullOrWhiteSpace(artists.DisplayText)
                ? artists.GetCombinedNames()
                : artists.DisplayText;
        var allArtistNames = artists.Select(a => a.Name).ToList();

        // --- Apple ISRC retrieval ---
        if (!string.IsNullOrWhiteSpace(isrc))
        {
            try
            {
                // The lookup uses the us storefront, and any exception it throws falls through to
                // the search path.
                var res = await AppleMusicApi.GetSongByIsrcAsync(isrc, "us");
                // Without this variant check an ISRC hit would bypass the -0.30 alternate-variant
                // penalty that CalculateScore applies to search candidates.
                if (res?.Attributes != null && !MatcherUtils.IsAltVariant(res.Attributes.Name, title))
                {
                    return new ItunesTrackResult(
                        res.Attributes.Url,
                        res.Attributes.Name,
                        res.Attributes.ArtistName,
                        res.Attributes.DurationInMillis,
                        res.Attributes.Isrc,
                        score: 1.0);
                }
            }
            catch
            {
                // continue to search
            }
        }

        // --- Concurrent queries ---
        var queries = new[]
        {
            $"{artistText} {title}".Trim(),
            $"{title} {artistText}".Trim()
        };

        // FetchTracksAsync catches its own errors, so WhenAll always completes with one list per
        // query, possibly empty.
        var tasks = queries.Select(q => FetchTracksAsync(q));
        var results = await Task.WhenAll(tasks);

        // dedupe by trackId
        var uniqueTracks = new Dictionary<long, ItunesTrack>();
        foreach (var tracks in results)
        {
            foreach (var t in tracks)
            {
                // The first copy wins, so a track returned by both queries keeps the copy from the
                // artist-first query and is scored once.
                if (!uniqueTracks.ContainsKey(t.TrackId))
                    uniqueTracks[t.TrackId] = t;
            }
        }

        if (uniqueTracks.Count == 0)
            return null;

        // --- Score each candidate ---
        double bestScore = double.MinValue;
        ItunesTrackResult? bestResult = null;

        foreach (var t in uniqueTracks.Values)
        {
            double score = CalculateScore(
                title, artistText, allArtistNames,
                t.TrackName, t.ArtistName,
                t.TrackTimeMillis, expectedDurationSeconds,
                t.Isrc, isrc,
                t.CollectionName, t.CollectionArtistId, t.CollectionType, t.TrackCount,
                expectedAlbum);

            // Strict greater-than keeps the earlier candidate on ties, and the loop below stops
            // once the best reaches 1.05, leaving later candidates unscored.
            if (score > bestScore)
            {
                bestScore = score;
                bestResult = new ItunesTrackResult(t, score);
            }

            // Early exit on high-confidence hit
            if (bestScore >= 1.05)
                break;
        }

        // Example: title similarity 1.0 (0.35), duration score 0.5 (0.15) and half artist overlap
        // (0.10), with every other term at zero, sum to 0.60 and pass this floor.
        if (bestResult == null || bestScore < 0.55)
            return null;

        return bestResult;
    }

    // ------------------------------------------------------------------
    // Internals
    // ------------------------------------------------------------------
    private async Task<List<ItunesTrack>> FetchTracksAsync(string query)
    {
        var results = new List<ItunesTrack>();
        try
        {
            var encoded = Uri.EscapeDataString(query);
            // The Where below also keeps only entries whose wrapperType is track and whose kind is
            // song.
            var url = $"{SearchUrl}?term={encoded}&media=music&entity=song&limit={ResultsPerQuery}";

            // Network errors, timeouts, non-success status codes and malformed JSON all throw here
            // and are caught below, leaving the list empty.
            var resp = await _http.GetFromJsonAsync<ItunesSearchResponse>(url);
            if (resp?.Results != null)
            {
                results.AddRange(resp.Results.Where(r =>
                    r.WrapperType == "track" && r.Kind == "song"));
            }
        }
        catch
        {
            // silent fail – caller will get fewer results
        }
        return results;
    }

    /// <summary>
    /// Sums the weighted parts into an unbounded score: title similarity ×0.35, duration ×0.30,
    /// artist overlap ×0.20 and the share of expected names found in the track title ×0.10, plus
    /// MatcherUtils bonuses and penalties. Example: tSim 1.0, durScore 1.0 and overlap 1.0, with
    /// the rest zero, give 0.85, and a matching ISRC adds 0.15 for 1.00.
    /// </summary>
    private double CalculateScore(
        string originalTitle,
        string artistText,
        List<string> allArtistNames,
        string? trackTitle,
        string? artistName,
        long trackTimeMillis,
        int expectedDurationSeconds,
        string? trackIsrc,
        string expectedIsrc,
        string? collectionName = null,
        long? collectionArtistId = null,
        string? collectionType = null,
        int? trackCount = null,
        string? expectedAlbum = null)
    {
        trackTitle ??= string.Empty;
        var normTrack = MatcherUtils.Normalize(trackTitle);
        var normalizedArtists = allArtistNames.Select(MatcherUtils.Normalize).ToList();

        var tSim = MatcherUtils.TitleSimilarity(originalTitle, trackTitle);
        // Counts expected names that appear inside the normalized track title. With 2 artists and
        // 1 found, that is 0.5 × 0.10 = 0.05, and Max(1, …) prevents division by zero for an empty
        // artist list.
        var artistScore = (double)normalizedArtists.Count(a => normTrack.Contains(a))
                          / Math.Max(1, allArtistNames.Count) * 0.10;
        // Only the candidate's single artistName string is compared against the expected names.
        var artistOverlap = MatcherUtils.ArtistOverlap(
            new List<string> { artistName ?? string.Empty }, normalizedArtists);
        var artistBonus = artistOverlap * 0.20;

        // Integer division truncates, so 249999 ms becomes 249 seconds.
        var durScore = MatcherUtils.DurationScore((int)(trackTimeMillis / 1000), expectedDurationSeconds);
        var originalBonus = MatcherUtils.OriginalReleaseBonus(collectionName, trackTitle);
        var singleEpBonus = MatcherUtils.SingleOrEpBonus(collectionType, trackCount);
        // The mere presence of a collectionArtistId triggers the 0.15 penalty, as does
        // MatcherUtils classifying the collection as a compilation.
        var compPenalty = (collectionArtistId.HasValue || MatcherUtils.IsCompilationAlbum(collectionType, trackCount)) ? -0.15 : 0;
        var albumScore = MatcherUtils.AlbumScore(collectionName, expectedAlbum);

        bool isAlt = MatcherUtils.IsAltVariant(trackTitle, originalTitle);
        // The comparison ignores case. No bonus is given when either side is blank or the title is
        // an alternate variant, so a variant with a matching ISRC still nets -0.30.
        double isrcBonus = (!string.IsNullOrWhiteSpace(trackIsrc) && !string.IsNullOrWhiteSpace(expectedIsrc)
                            && trackIsrc.ToUpperInvariant() == expectedIsrc.ToUpperInvariant()
                            && !isAlt) ? 0.15 : 0;

        double altPenalty = isAlt ? -0.30 : 0;
        var zeroArtistPenalty = MatcherUtils.ZeroArtistPenalty(artistOverlap, normalizedArtists);

        return tSim * 0.35 +
               durScore * 0.30 +
               artistBonus +
               artistScore +
               originalBonus +
               singleEpBonus +
               compPenalty +
               albumScore +
               isrcBonus +
               altPenalty +
               zeroArtistPenalty;
    }
}

/// <summary>
/// Returned to callers. One constructor serves scored search candidates and the other serves the
/// ISRC lookup.
/// </summary>
public class ItunesTrackResult
{
    public string TrackViewUrl { get; }
    public string TrackName { get; }
    public string ArtistName { get; }
    public long TrackTimeMillis { get; }
    public string? Isrc { get; }
    public double Score { get; }

    public ItunesTrackResult(ItunesTrack track, double score)
    {
        TrackViewUrl = track.TrackViewUrl;
        // Null names become empty strings so callers need not null-check them, while Isrc stays
        // nullable.
        TrackName = track.TrackName ?? string.Empty;
        ArtistName = track.ArtistName ?? string.Empty;
        TrackTimeMillis = track.TrackTimeMillis;
        Isrc = track.Isrc;
        Score = score;
    }

    public ItunesTrackResult(string url, string title, string artist, long durationMs, string? isrc, double score)
    {
        TrackViewUrl = url;
        TrackName = title;
        ArtistName = artist;
        TrackTimeMillis = durationMs;
        Isrc = isrc;
        Score = score;
    }
}

/// <summary>
/// One entry of the iTunes Search response, bound through System.Text.Json attributes when
/// GetFromJsonAsync deserializes it.
/// </summary>
public class ItunesTrack
{
    [JsonPropertyName("trackId")] public long TrackId { get; set; }
    [JsonPropertyName("trackName")] public string? TrackName { get; set; }
    [JsonPropertyName("artistName")] public string? ArtistName { get; set; }
    [JsonPropertyName("trackViewUrl")] public string TrackViewUrl { get; set; }
    [JsonPropertyName("trackTimeMillis")] public long TrackTimeMillis { get; set; }
    [JsonPropertyName("isrc")] public string? Isrc { get; set; }
    [JsonPropertyName("wrapperType")] public string? WrapperType { get; set; }
    [JsonPropertyName("kind")] public string? Kind { get; set; }
    [JsonPropertyName("collectionName")] public string? CollectionName { get; set; }
    [JsonPropertyName("collectionArtistId")] public long? CollectionArtistId { get; set; }
    [JsonPropertyName("collectionType")] public string? CollectionType { get; set; }
    [JsonPropertyName("trackCount")] public int? TrackCount { get; set; }
}

/// <summary>
/// Top-level search body. Only Results is read, and a null Results yields no candidates.
/// </summary>
public class ItunesSearchResponse
{
    [JsonPropertyName("resultCount")] public int ResultCount { get; set; }
    [JsonPropertyName("results")] public List<ItunesTrack>? Results { get; set; }
}
