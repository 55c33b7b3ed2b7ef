/*
 * Reuses the Spotify link lookup and conversion-service download but saves into the user's MP3
 * folder, with ConvertToMp3 and WriteMetadata set to true and FireMusicDuration set to false.
 */
using JadShazamAPI.Components.New;
using ELRIBEX.Components.Helpers;
using ELRIBEX.Components.PlatformMatchers;
using ELRIBEX.Views.Pages.New_2026.Settings;
using System.IO;
using System.Linq;
using System.Net.Http;
using static ELRIBEX.Components.Helpers.Files;

namespace ELRIBEX.Components.Downloaders.Spotify
{
    public class SpotifyMp3DownloaderClient : SpotifyDownloaderClient
    {
        public override bool WriteMetadata => true;
        public override bool ConvertToMp3 => true;
        public override bool FireMusicDuration => false;

        public SpotifyMp3DownloaderClient(
            NewMusic Music,
            DownloadUrlGetType downloadUrlGetType = DownloadUrlGetType.First,
            HttpClient? http = null) : base(Music, downloadUrlGetType, http)
        {
        }

        /// <summary>
        /// Returns null when no MP3 folder is set even after the settings prompt, since the user
        /// can dismiss it.
        /// </summary>
        protected override DirectoryInfo? GetDownloadDirectory()
        {
            if (string.IsNullOrEmpty(Mp3DownloadPath))
            {
                SettingsPageNew.Instance.SelectDownloadPath(this, null);

                if (string.IsNullOrEmpty(Mp3DownloadPath))
                    return null;
            }

            return new DirectoryInfo(Mp3DownloadPath);
        }
    }
}
