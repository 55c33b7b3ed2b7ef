/*
 * Two downloaders that fetch a track's audio from YouTube with YoutubeExplode. The base client
 * finds the video link, picks the audio stream with the highest bitrate and hands its URL and
 * container name to the shared Download flow, which converts it to mp3 because ConvertToMp3 is
 * true. It saves into the YouTube cache folder. The Mp3 variant saves into the user's MP3 folder
 * instead, asking for one if it is unset, and it writes tags and raises no duration events.
 */
using JadShazamAPI.Components.New;
using JadShazamAPI.Components.Other;
using ELRIBEX.Components.Downloaders.Base;
using ELRIBEX.Components.Downloaders.Youtube;
using ELRIBEX.Components.Helpers;

using ELRIBEX.Views.Pages;
using ELRIBEX.Views.Pages.New_2026.Settings;

using System;
using System.IO;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using YoutubeExplode;
using YoutubeExplode.Videos;
using YoutubeExplode.Videos.Streams;

namespace ELRIBEX.Components.Downloaders.Youtube
{
    public class YoutubeDownloaderClient : MusicDownloaderClient
    {
        public override bool ConvertToMp3 => true;

        public YoutubeDownloaderClient(NewMusic Music, HttpClient http = null) : base(Music, http)
        {
        }

        protected override DirectoryInfo GetDownloadDirectory() =>
            new(Files.MusicYoutubeCachePath);

        /// <summary>
        /// A link stored on the track is used first; otherwise PlatformApi is asked, and a blank
        /// answer becomes null.
        /// </summary>
        private static async Task<string?> GetYoutubeLinks(NewMusic x)
        {
            if (x.Links.TryGet(Link.Youtube, out var r))
            {
                return r;
            }

            var link = await PlatformApi.GetSpecificPlatformLink(x, PlatformApi.Platform.Youtube, false);

            if (string.IsNullOrWhiteSpace(link))
                return null;

            return link;
        }

        protected override async Task<string?> GetDownloadUrl(CancellationToken cancellationToken = default)
        {

            NewMusic? music = this.Music;
            if (music == null)
            {
                return string.Empty;
            }

            string? link = await GetYoutubeLinks(music);
            if (string.IsNullOrWhiteSpace(link))
            {
                return string.Empty;
            }
            var ytclient = new YoutubeClient(this._httpClient);
            // VideoId.Parse throws on a link it can't read, and Download's catch turns that into
            // an "error_" result.
            var videoId = VideoId.Parse(link);
            var manifest = await ytclient.Videos.Streams.GetManifestAsync(videoId, cancellationToken);
            var bestAudioStream = manifest.GetAudioStreams().GetWithHighestBitrate();
            // Setting the extension from the stream's container, such as webm or mp4, makes
            // Download skip its HEAD request.
            this.FileExtension = bestAudioStream.Container.ToString();
            return bestAudioStream.Url;
        }

        public override async Task<bool> Test()
        {
            return true;
        }


    }
    public class YoutubeMp3DownloaderClient : YoutubeDownloaderClient
    {
        public override bool WriteMetadata => true;
        /// <summary>
        /// Turns off OnMusicDuration for this client, including the -1 failure report.
        /// </summary>
        public override bool FireMusicDuration => false;

        public YoutubeMp3DownloaderClient(NewMusic Music, HttpClient http = null) : base(Music, http)
        {
        }

        /// <summary>
        /// Same folder rule as the MRA downloader: a null return makes Download ask the user to
        /// select a path.
        /// </summary>
        protected override DirectoryInfo GetDownloadDirectory()
        {
            if (string.IsNullOrEmpty(Files.Mp3DownloadPath))
            {
                SettingsPageNew.Instance.SelectDownloadPath(this);
                if (string.IsNullOrEmpty(Files.Mp3DownloadPath))
                    return null;
            }
            return new DirectoryInfo(Files.Mp3DownloadPath);

        }
    }
}
