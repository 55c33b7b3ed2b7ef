/*
 * Finds the SoundCloud track that best matches the current Music item and turns it into a direct
 * stream URL for the base downloader. GetDownloadUrl runs a fixed chain: get a client id, build a
 * query, score the search results, pick a progressive transcoding of the winner, then resolve it
 * with the client id and the winner's track authorization. Any exception in that chain is
 * swallowed and reported as an empty string. Files go to the MP3 download folder, and the user is
 * asked to choose one when it is unset.
 */
using JadShazamAPI.Components.New;
using ELRIBEX.Components.PlatformMatchers;
using ELRIBEX.Components.PlatformMatchers.ELRIBEX;
using ELRIBEX.Views.Pages.New_2026.Settings;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using static ELRIBEX.Components.Helpers.Files;

namespace ELRIBEX.Components.Downloaders.SoundCloud
{
    internal class SoundCloudApiDownloadClient : MusicDownloaderClient
    {
        public override bool WriteMetadata => true;
        public SoundCloudApiDownloadClient(NewMusic Music, HttpClient? http = null) : base(Music, http)
        {
        }

        /// <summary>
        /// Returns null when no MP3 folder is set, even after prompting the user once.
        /// </summary>
        protected override System.IO.DirectoryInfo? GetDownloadDirectory()
        {
            if (string.IsNullOrEmpty(Mp3DownloadPath))
            {
                // The path is checked again after the prompt because the user can close it without
                // choosing, leaving the path empty.
                SettingsPageNew.Instance.SelectDownloadPath(this, null);

                if (string.IsNullOrEmpty(Mp3DownloadPath))
                    return null;
            }
            return new System.IO.DirectoryInfo(Mp3DownloadPath);
        }

        protected override async Task<string> GetDownloadUrl(CancellationToken cancellationToken = default)
        {
            try
            {
                string? clientId = await GetClientId(cancellationToken);
                if (string.IsNullOrEmpty(clientId))
                    return string.Empty;

                string query = BuildSearchQuery();

                // The track and its authorization token come from the same winning search result
                // and must stay paired for ResolveStreamUrl.
                var (track, trackAuth) = await SearchBestMatch(query, clientId, cancellationToken);
                if (track == null)
                    return string.Empty;

                FileExtension = "mp3";


                string? transcodingUrl = GetProgressiveTranscodingUrl(track);
                if (string.IsNullOrEmpty(transcodingUrl))
                    return string.Empty;

                return await ResolveStreamUrl(transcodingUrl, clientId, trackAuth, cancellationToken);
            }
            catch (Exception)
            {
            }

            return string.Empty;
        }

        private async Task<string?> GetClientId(CancellationToken cancellationToken)
        {
            try
            {
                // The SquidSoundCloudApi id is preferred; an exception or empty result from it
                // falls through to SoundCloudMatcher.
                string? squidId = await SquidSoundCloudApi.GetClientIdAsync(_httpClient, cancellationToken);
                if (!string.IsNullOrEmpty(squidId))
                    return squidId;
            }
            catch (Exception)
            {
            }

            return await SoundCloudMatcher.Instance?.GetClientIdAsync();
        }

        /// <summary>
        /// Builds "Artist - Title" when both parts have non-blank text, e.g. "A" and "B" give "A -
        /// B"; otherwise the item's full name is used as is.
        /// </summary>
        private string BuildSearchQuery()
        {
            string artist = Music.ArtistText;
            string title = Music.Title;

            if (!string.IsNullOrWhiteSpace(artist) && !string.IsNullOrWhiteSpace(title))
                return $"{artist} - {title}";

            return Music.FullName;
        }

        /// <summary>
        /// Scores each search result with CalculateScore and returns the highest one with its
        /// track_authorization, or (null, null) when there are no results or the best score is
        /// below 0.55.
        /// </summary>
        private async Task<(JObject?, string?)> SearchBestMatch(string query, string clientId, CancellationToken cancellationToken)
        {
            JArray? results = await SquidSoundCloudApi.SearchAsync(
                query, clientId, _httpClient, limit: 10, cancellationToken);

            if (results == null || !results.HasValues)
                return (null, null);

            // The displayed artist text feeds title matching, falling back to the combined names
            // when blank; the separate names list drives the artist and uploader checks.
            string artistText = string.IsNullOrWhiteSpace(Music.Artists.DisplayText)
                ? Music.Artists.GetCombinedNames()
                : Music.Artists.DisplayText;

            List<string> allArtistNames = Music.Artists.Select(a => a.Name).ToList();
            int expectedDurationMs = Music.Duration.HasValue ? (int)Music.Duration.Value.TotalMilliseconds : 0;

            JObject? best = null;
            string? bestTrackAuth = null;
            // Starting at double.MinValue lets the first result lead even with a negative score;
            // later ones replace it only with a strictly higher score, so ties keep the earlier
            // result.
            double bestScore = double.MinValue;

            foreach (JObject track in results.Cast<JObject>())
            {
                double score = CalculateScore(
                    originalTitle: Music.Title,
                    artistText: artistText,
                    allArtistNames: allArtistNames,
                    trackTitle: track.Value<string>("title") ?? "",
                    uploaderUsername: track["user"]?.Value<string>("username") ?? "",
                    expectedDurationMs: expectedDurationMs,
                    actualDurationMs: track.Value<int>("duration"),
                    playbackCount: track.Value<int>("playback_count")
                );

                if (score > bestScore)
                {
                    bestScore = score;
                    best = track;
                    bestTrackAuth = track.Value<string>("track_authorization");
                }


                if (bestScore >= 1.05)
                    break;
            }

            // Example: a title score of 1.0 with a duration within 3 seconds gives 0.35 + 0.30 =
            // 0.65 and passes, while the same title with an unknown duration gives 0.35 + 0.09 =
            // 0.44 and is rejected unless the 0.20 uploader match lifts it.
            if (bestScore < 0.55)
                return (null, null);

            return (best, bestTrackAuth);
        }

        /// <summary>
        /// Weighted sum: title similarity times 0.35, duration band times 0.30, up to 0.1 for
        /// artist names in the track title, 0.20 for an uploader matching an artist, 0.05 for
        /// 10,000 or more plays, and -0.25 for a cover or remix.
        /// </summary>
        private static double CalculateScore(
            string originalTitle,
            string artistText,
            List<string> allArtistNames,
            string trackTitle,
            string uploaderUsername,
            int expectedDurationMs,
            int actualDurationMs,
            int playbackCount)
        {
            string normQuery = MatcherUtils.Normalize(artistText + " " + originalTitle);
            string normTrack = MatcherUtils.Normalize(trackTitle);
            string normUploader = MatcherUtils.Normalize(uploaderUsername);
            List<string> normArtists = allArtistNames.Select(MatcherUtils.Normalize).ToList();

            double fuzzy = MatcherUtils.Similarity(normQuery, normTrack);
            double jaccard = MatcherUtils.JaccardSimilarity(normQuery, normTrack);
            double titleScore = fuzzy * 0.5 + jaccard * 0.5;

            // Fraction of artist names found in the normalized track title, scaled to 0.1; e.g.
            // one of two artists found gives 0.5 × 0.1 = 0.05. Math.Max keeps an empty artist list
            // from dividing by zero.
            double artistScore = (double)normArtists.Count(a => normTrack.Contains(a)) / Math.Max(1, allArtistNames.Count) * 0.1;
            bool uploaderMatch = normArtists.Any(a => normUploader.Contains(a) || a.Contains(normUploader));
            double uploaderScore = uploaderMatch ? 0.20 : 0;


            double durationScore;
            if (expectedDurationMs <= 0 || actualDurationMs <= 0)
            {
                durationScore = 0.30;
            }
            else
            {
                // Integer division drops the fraction, so a 3.9-second gap counts as 3 and still
                // earns the full 1.00 band.
                int diffSeconds = Math.Abs(expectedDurationMs - actualDurationMs) / 1000;
                durationScore = diffSeconds <= 3 ? 1.00
                              : diffSeconds <= 8 ? 0.85
                              : diffSeconds <= 15 ? 0.60
                              : diffSeconds <= 25 ? 0.30
                              : 0.00;
            }

            double penalty = MatcherUtils.IsCoverOrRemix(normTrack, originalTitle, normArtists, normUploader)
                           ? -0.25 : 0;

            double popularityBonus = playbackCount >= 10_000 ? 0.05 : 0;

            return titleScore   * 0.35
                 + durationScore * 0.30
                 + artistScore
                 + uploaderScore
                 + popularityBonus
                 + penalty;
        }

        /// <summary>
        /// Returns the URL of the transcoding with the mp3_1_0 preset and progressive protocol,
        /// else the first progressive one, else null; a null makes GetDownloadUrl return an empty
        /// string.
        /// </summary>
        private static string? GetProgressiveTranscodingUrl(JObject track)
        {
            var transcodings = track["media"]?["transcodings"] as JArray;
            if (transcodings == null)
                return null;

            foreach (JObject t in transcodings.Cast<JObject>())
            {
                string preset = t.Value<string>("preset") ?? "";
                string protocol = t["format"]?.Value<string>("protocol") ?? "";

                if (preset == "mp3_1_0" && protocol == "progressive")
                    return t.Value<string>("url");
            }

            foreach (JObject t in transcodings.Cast<JObject>())
            {
                string protocol = t["format"]?.Value<string>("protocol") ?? "";
                if (protocol == "progressive")
                    return t.Value<string>("url");
            }

            return null;
        }

        private async Task<string?> ResolveStreamUrl(string transcodingUrl, string clientId, string? trackAuth, CancellationToken cancellationToken)
        {
            string separator = transcodingUrl.Contains('?') ? "&" : "?";
            string url = $"{transcodingUrl}{separator}client_id={clientId}";
            if (!string.IsNullOrEmpty(trackAuth))
                url += $"&track_authorization={trackAuth}";

            // A non-success status makes GetStringAsync throw, which GetDownloadUrl catches and
            // turns into an empty string.
            string json = await _httpClient.GetStringAsync(url, cancellationToken);
            return JObject.Parse(json).Value<string>("url");
        }

        /// <summary>
        /// Runs search and resolution on a fixed query; returns true whenever nothing throws,
        /// whether or not a track was found, and has no catch, so failures reach the caller.
        /// </summary>
        public async override Task<bool> Test()
        {
            string? clientId = await GetClientId(CancellationToken.None);
            var (track, trackAuth) = await SearchBestMatch("RomancePlanet STAKILLAZ FALL FROM THE SKY PT.2", clientId, CancellationToken.None);
            if (track != null)
            {
                string? transcodingUrl = GetProgressiveTranscodingUrl(track);
                if (!string.IsNullOrEmpty(transcodingUrl))
                    await ResolveStreamUrl(transcodingUrl, clientId, trackAuth, CancellationToken.None);
            }
            return true;
        }
    }
}
