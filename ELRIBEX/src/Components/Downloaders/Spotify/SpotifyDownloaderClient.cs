/*
 * Gets a downloadable file URL for the current item by finding its Spotify track link and handing
 * it to an external conversion service. GetDownloadUrl takes the stored track link or asks
 * PlatformApi for one, then GetSpoMp3DownloadUrl posts it, receives a task id and listens on a
 * WebSocket for status messages until the service reports success or failure, closes, or 120
 * seconds pass. Every failure becomes an empty string or null rather than an exception. Files are
 * stored in the Spotify cache folder.
 */
using JadShazamAPI.Components.New;
using JadShazamAPI.Components.Other;
using ELRIBEX.Views.Pages.New_2026.Settings;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SpotifyExplode;
using SpotifyExplode.Tracks;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using static ELRIBEX.Components.Helpers.Files;
namespace ELRIBEX.Components.Downloaders.Spotify
{
    public class SpotifyDownloaderClient : MusicDownloaderClient
    {
        public enum DownloadUrlGetType
        {
            First,
            SpotifyExplode,
        }

        private readonly DownloadUrlGetType _downloadUrlGetType;

        public SpotifyDownloaderClient(
            NewMusic Music,
            DownloadUrlGetType downloadUrlGetType = DownloadUrlGetType.First,
            HttpClient? http = null) : base(Music, http)
        {
            _downloadUrlGetType = downloadUrlGetType;
        }

        /// <summary>
        /// Always the cache folder with no prompt; SpotifyMp3DownloaderClient overrides this with
        /// the user's MP3 folder.
        /// </summary>
        protected override DirectoryInfo GetDownloadDirectory()
        {
            return new DirectoryInfo(MusicSpotifyCachePath);
        }

        protected override async Task<string> GetDownloadUrl(CancellationToken cancellationToken = default)
        {
            try
            {
                string? spotifyTrackUrl = await GetSpotifyLinks(Music);

                if (string.IsNullOrEmpty(spotifyTrackUrl))
                {
                    return string.Empty;
                }


                // A null result from the helper fails this check too, so the method falls through
                // to an empty string.
                string kek = await GetSpoMp3DownloadUrl(spotifyTrackUrl, cancellationToken);
                if (!string.IsNullOrEmpty(kek))
                {
                    return kek;
                }
            }
            catch (Exception ex)
            {
            }

            return string.Empty;
        }
        /// <summary>
        /// Two steps: a POST of the track link returns a task_id, then the status socket for that
        /// task is read until a SUCCESS message with a download path arrives. Returns null on any
        /// other outcome.
        /// </summary>
        private async Task<string?> GetSpoMp3DownloadUrl(string spotifyTrackUrl, CancellationToken cancellationToken)
        {
            try
            {
                var requestBody = new { ExternalUrl = spotifyTrackUrl };
                string jsonBody = JsonConvert.SerializeObject(requestBody);

                using StringContent content = new(jsonBody, System.Text.Encoding.UTF8, "application/json");

                HttpResponseMessage initResponse = await _httpClient.PostAsync(
                    "https://spomp3.com/download/spotify",
                    content,
                    cancellationToken);

                if (!initResponse.IsSuccessStatusCode)
                {
                    return null;
                }

                string initJson = await initResponse.Content.ReadAsStringAsync();
                JObject initResult = JObject.Parse(initJson);
                string? taskId = initResult.Value<string>("task_id");

                if (string.IsNullOrEmpty(taskId))
                {
                    return null;
                }

                using ClientWebSocket ws = new();

                using CancellationTokenSource timeoutCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
                // Linked to the caller's token, so either caller cancellation or the 120-second
                // limit ends the wait; the resulting cancellation exception is caught below and
                // gives null.
                timeoutCts.CancelAfter(TimeSpan.FromSeconds(120));

                await ws.ConnectAsync(new Uri($"wss://spomp3.com/ws/status/{taskId}"), timeoutCts.Token);

                // A message can arrive in several frames, so bytes collect here until EndOfMessage
                // and only then are decoded and parsed; the buffer is cleared for the next
                // message.
                List<byte> messageBuffer = new();
                byte[] receiveBuffer = new byte[4096];

                while (ws.State == WebSocketState.Open)
                {
                    var result = await ws.ReceiveAsync(new ArraySegment<byte>(receiveBuffer), timeoutCts.Token);

                    if (result.MessageType == WebSocketMessageType.Close)
                        break;

                    messageBuffer.AddRange(new ArraySegment<byte>(receiveBuffer, 0, result.Count));

                    if (!result.EndOfMessage)
                        continue;

                    string message = Encoding.UTF8.GetString(messageBuffer.ToArray());
                    messageBuffer.Clear();

                    JObject statusObj = JObject.Parse(message);
                    string? state = statusObj.Value<string>("state");

                    // Any state other than SUCCESS or FAILURE keeps the loop waiting for the next
                    // message.
                    if (state == "SUCCESS")
                    {
                        // Only the first entry of songs is used; a missing path ends the wait with
                        // null.
                        string? downloadPath = statusObj["songs"]?.FirstOrDefault()?.Value<string>("download_path");
                        if (string.IsNullOrEmpty(downloadPath)) break;

                        return $"https://spomp3.com/files/{downloadPath}";
                    }
                    else if (state == "FAILURE")
                    {
                        break;
                    }
                }
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Posts title, artist and link as form fields to a second service and returns its dlink
        /// when status is success. Unlike the other helper, every failure returns an empty string,
        /// not null, since EnsureSuccessStatusCode and parse errors are caught.
        /// </summary>
        private async Task<string?> GetSpotiSongDownloader(HttpClient client, NewMusic music, string spotifyyUrl, CancellationToken cancellationToken)
        {
            try
            {
                var formData = new FormUrlEncodedContent(new[]
                {
                   new KeyValuePair<string, string>("song_name", music.Title!),
                   new KeyValuePair<string, string>("artist_name", music.ArtistText!),
                   new KeyValuePair<string, string>("url", spotifyyUrl),
                });

                var request = new HttpRequestMessage(HttpMethod.Post, "https://members.spotisongdownloader.com/api/composer/spotify/swd.php");
                request.Content = formData;

                using (request)
                {
                    var response = await client.SendAsync(request);
                    response.EnsureSuccessStatusCode();

                    JToken result = JToken.Parse(await response.Content.ReadAsStringAsync());

                    if (result.Value<string>("status") == "success")
                    {
                        return result.Value<string>("dlink") ?? string.Empty;
                    }
                }
            }
            catch (Exception)
            {
            }

            return string.Empty;
        }

        /// <summary>
        /// A stored Spotify link is used only if it is a track URL; other link types fall back to a
        /// PlatformApi lookup, and a blank lookup result becomes null.
        /// </summary>
        private static async Task<string?> GetSpotifyLinks(NewMusic x)
        {
            if (x.Links.TryGet(Link.OpenSpotify, out var url) && url.Contains("/track/"))
            {
                return url;
            }

            string? spotifyLink = await PlatformApi.GetSpecificPlatformLink(x, PlatformApi.Platform.Spotify, false);

            if (string.IsNullOrWhiteSpace(spotifyLink))
            {
                return null;

            }

            return spotifyLink;
        }

        /// <summary>
        /// Parses a fixed track URL with SpotifyExplode, which throws on an invalid one, and calls
        /// GetSpotiSongDownloader, ignoring its result; returns true whenever nothing throws.
        /// </summary>
        public override async Task<bool> Test()
        {
            string url2 = "https://open.spotify.com/track/6JNJERZGJwDVgkmbohBw7u";

            SpotifyClient spotify = new(_httpClient);

            TrackId trackId = TrackId.Parse(url2);

            await GetSpotiSongDownloader(_httpClient, Music, url2, CancellationToken.None);


            return true;
        }
    }
}
