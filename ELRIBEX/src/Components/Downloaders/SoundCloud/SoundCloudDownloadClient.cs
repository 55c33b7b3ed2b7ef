/*
 * Finds a downloadable SoundCloud audio stream for a NewMusic item and gives the
 * MusicDownloaderClient base a folder and an address to download from. GetDownloadUrl takes the
 * item's stored SoundCloud link, or asks PlatformApi for one. It then loads the track through the
 * client from SoundCloudMatcher and ranks its transcodings by format and by how close their length
 * is to the item's. It asks for a stream address for each in turn until one comes back. The chosen
 * stream sets FileExtension and passes its length to FireMusicDurationFunc.
 */
using JadShazamAPI.Components.New;
using JadShazamAPI.Components.Other;
using ELRIBEX.Components.Downloaders.Base;
using ELRIBEX.Components.Helpers;
using ELRIBEX.Components.PlatformMatchers.ELRIBEX;
using System.IO;
using System.Net.Http;
using SoundCloudExplode;
using SoundCloudExplode.Tracks;
using static ELRIBEX.Components.Downloaders.SoundCloud.SoundCloudDownloadClient;

namespace ELRIBEX.Components.Downloaders.SoundCloud
{
    internal class SoundCloudDownloadClient : MusicDownloaderClient
    {
        public override bool WriteMetadata => true;
        public SoundCloudDownloadClient(NewMusic Music, HttpClient http = null) : base( Music, http) { }

        protected override DirectoryInfo GetDownloadDirectory()
        {
            // With no folder set, SelectDownloadPath is called once, and null is returned if the
            // path is still empty afterwards.
            if (string.IsNullOrEmpty(Files.Mp3DownloadPath))
            {
                ELRIBEX.Views.Pages.New_2026.Settings.SettingsPageNew.Instance.SelectDownloadPath(this);
                if (string.IsNullOrEmpty(Files.Mp3DownloadPath))
                    return null;
            }

            return new DirectoryInfo(Files.Mp3DownloadPath);
        }

        /// <summary>
        /// Returns an empty string, never null, when no link is found, no stream address comes
        /// back, or any step throws.
        /// </summary>
        protected override async Task<string> GetDownloadUrl(CancellationToken cancellationToken = default)
        {
            try
            {
                var soundcloudUrl = await GetSoundCloudUrl(Music);
                if (string.IsNullOrEmpty(soundcloudUrl))
                    return string.Empty;

                var url = await GetDownloadUrlFrom_Explode(_httpClient, soundcloudUrl);
                if (string.IsNullOrEmpty(url))
                    return string.Empty;

                return url;
            }
            catch (Exception ex)
            {

            }
            return string.Empty;
        }

        private async Task<string> GetDownloadUrlFrom_Explode(HttpClient httpClient, string soundCloudUrl)
        {
            // The client comes from the shared matcher instead of being created here.
            var client = await SoundCloudMatcher.Instance?.GetClientAsync();

            if (client == null)
                return null;

            try
            {
                var track = await client.Tracks.GetAsync(soundCloudUrl);

                if (track == null)
                    return null;

                // Ranking compares each stream with the item's own duration, so a clip much
                // shorter than the song is dropped before any address is requested.
                var rankedTranscodings = GetRankedTranscodings(track, Music.Duration);

                if (rankedTranscodings.Count == 0)
                    return null;

                // Tried best first; a transcoding that yields an empty address is skipped for the
                // next, while an exception ends the search and the method returns null.
                foreach (var transcoding in rankedTranscodings)
                {
                    string downloadUrl = await GetDownloadUrlFromTranscoding(transcoding, client);

                    if (!string.IsNullOrEmpty(downloadUrl))
                    {
                        // The file is named after the stream's type, not the HEAD answer of the
                        // address.
                        FileExtension = GetExtensionFromMimeType(transcoding.Format?.MimeType);
                        // The stream's own length is passed on, in the same milliseconds the
                        // ranking compares.
                        if (transcoding.Duration.HasValue)
                            FireMusicDurationFunc((int)transcoding.Duration.Value);

                        return downloadUrl;
                    }
                }
            }
            catch (Exception ex)
            {
                GarmeTo.Debugg.WriteLine("Error GetDownloadUrlFrom_Explode: " + ex.Message);
            }

            return null;
        }

        private async Task<string> GetDownloadUrlFromTranscoding(Transcoding transcoding, SoundCloudClient client)
        {
            if (client == null)
                return null;

            // The client is initialized on demand before it is asked for the stream address.
            if (!client.IsInitialized)
                await client.InitializeAsync();

            var url = await client.Tracks.GetDownloadUrlAsync(transcoding, CancellationToken.None);

            return url;
        }

        /// <summary>
        /// Keeps transcodings that have an address and a duration, scores each as ScoreTranscoding
        /// minus a length penalty, drops scores below zero and sorts the rest best first. For a
        /// 200000 ms song, an hq progressive audio/mpeg stream of 199000 ms scores 100 + 30 + 20 =
        /// 150, minus a 0.5 penalty truncated to 0, so 150; a 30000 ms clip is dropped.
        /// </summary>
        public static List<Transcoding> GetRankedTranscodings(Track track, TimeSpan? musicDuration)
        {

            if (track?.Media?.Transcodings == null || track.Media.Transcodings.Count == 0)
                return [];

            var validTranscodings = track.Media.Transcodings
                .Where(t => t != null
                         && t.Url != null
                         && t.Duration.HasValue)
                .ToList();

            if (validTranscodings.Count == 0)
                return [];

            // Get track metadata duration
            long? trackMs = musicDuration.HasValue ? (long)musicDuration.Value.TotalMilliseconds : null;
            // Without the item's duration, the longest transcoding's length becomes the reference,
            // so from here on trackMs always has a value, and the 34-second rule below applies
            // only when that value is zero or less.
            trackMs ??= validTranscodings.Select(t => t.Duration.Value).OrderByDescending(x => x).FirstOrDefault();

            // Calculate duration penalty
            double DurationPenalty(Transcoding t)
            {
                long tDur = t.Duration.Value;

                // With a reference length the penalty is the percentage distance from it, in both
                // directions: 180000 or 220000 ms against 200000 ms gives ratio 0.9 or 1.1 and
                // penalty 10. A ratio under 0.5 gives 1000, and the short-clip rule gives 500;
                // both exceed the 165 that ScoreTranscoding can reach at most, so such streams are
                // always dropped.
                if (trackMs.HasValue && trackMs.Value > 0)
                {
                    // If track has known duration, penalize based on percentage difference
                    double ratio = (double)tDur / trackMs.Value;

                    // Preview is significantly shorter (less than 50%)
                    if (ratio < 0.5)
                        return 1000; // Massive penalty

                    // Penalize based on how close to actual duration
                    // Closer = better (lower penalty)
                    return Math.Abs(1.0 - ratio) * 100;
                }
                else
                {
                    // If no track duration, use heuristic: full tracks are usually > 20 seconds
                    // Preview clips are typically around 30 seconds
                    // Penalize anything that's too short
                    if (tDur <= 34000) // 34 seconds or less is likely a preview
                        return 500; //give it extra attention
                    else
                        return 0; // This track is fine
                }
            }

            // Compute final scores
            var rankedTranscodings = validTranscodings
                .Select(t =>
                {
                    // The penalty is truncated to int before subtracting, so a penalty of 10.9
                    // costs 10 points; the filter that follows can leave the list empty.
                    int score = ScoreTranscoding(t) - (int)DurationPenalty(t);
                    return new { Item = t, FinalScore = score };
                })
                .Where(x => x.FinalScore >= 0)
                .OrderByDescending(x => x.FinalScore)
                .Select(x => x.Item)
                .ToList();



            return rankedTranscodings;
        }

        /// <summary>
        /// Chooses by a fixed preference order instead of the ranking: hq mp4 progressive, then hq
        /// mp4 hls, sq mpeg progressive, sq ogg hls. The first match's address is returned with the
        /// client id appended as a query parameter, or null if none matches. Throws when the policy
        /// is "block" in any letter case, or when there are no transcodings.
        /// </summary>
        public async ValueTask<string> GetDownloadUrlAsync(SoundCloudClient client, Track track, CancellationToken cancellationToken = default)
        {
            if (track.Policy?.ToLower() == "block")
                throw new SoundCloudExplode.Exceptions.TrackUnavailableException("This track is not available in your country");

            if (track.Media == null || track.Media.Transcodings == null || track.Media.Transcodings.Count == 0)
                throw new SoundCloudExplode.Exceptions.TrackUnavailableException("No transcodings found");

            var transcoding =
                track.Media.Transcodings.FirstOrDefault(x => x.Quality == "hq" && x.Format?.MimeType?.Contains("audio/mp4") == true && x.Format.Protocol == "progressive") ??
                track.Media.Transcodings.FirstOrDefault(x => x.Quality == "hq" && x.Format?.MimeType?.Contains("audio/mp4") == true && x.Format.Protocol == "hls") ??
                track.Media.Transcodings.FirstOrDefault(x => x.Quality == "sq" && x.Format?.MimeType?.Contains("audio/mpeg") == true && x.Format.Protocol == "progressive") ??
                track.Media.Transcodings.FirstOrDefault(x => x.Quality == "sq" && x.Format?.MimeType?.Contains("ogg") == true && x.Format.Protocol == "hls");

            return transcoding?.Url == null ? null : $"{transcoding.Url}?client_id={client.ClientId}";
        }

        /// <summary>
        /// A link already stored on the item is used without a network call; otherwise PlatformApi
        /// is asked, and a blank answer becomes null.
        /// </summary>
        static async Task<string> GetSoundCloudUrl(NewMusic x)
        {
            if (x.Links.TryGet(Link.SoundCloud, out var soundCloudlink))
                return soundCloudlink;

            var link = await PlatformApi.GetSpecificPlatformLink(x, PlatformApi.Platform.SoundCloud, false);

            if (string.IsNullOrWhiteSpace(link))
                return null;

            return link;
        }

        //Logic
        internal static int ScoreTranscoding(
           Transcoding t
       )
        {
            // Adds points for quality, protocol and MIME type; for example, sq over hls with
            // audio/mp4 scores 50 + 10 + 15 = 75.
            int score = 0;

            if (t.Quality == "hq") score += 100;
            if (t.Quality == "sq") score += 50;

            if (t.Format?.Protocol == "progressive") score += 30;
            if (t.Format?.Protocol == "hls") score += 10;

            if (t.Format?.MimeType?.Contains("audio/mpeg") == true) score += 20;
            if (t.Format?.MimeType?.Contains("audio/mp4") == true) score += 15;

            return score;
        }

        /// <summary>
        /// Runs the lookup on a fixed track address; its result is discarded, and true is returned
        /// unless an exception escapes the lookup.
        /// </summary>
        public override async Task<bool> Test()
        {
            await GetDownloadUrlFrom_Explode(_httpClient, "https://soundcloud.com/laurabranigan/self-control-1?utm_medium=api&utm_campaign=social_sharing&utm_source=id_314547");
            return true;
        }
    }
}
