/*
 * Downloader variant that saves into the configured MP3 download folder and asks the shared
 * download flow to write tags. If no folder is set, it opens the settings page's folder picker and
 * gives up if the folder is still unset.
 */
using JadShazamAPI.Components.New;
using JadShazamAPI.Components.Other;
using ELRIBEX.Components.Helpers;
using ELRIBEX.Components.Scripts;
using ELRIBEX.Views.Pages.New_2026.Settings;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace ELRIBEX.Components.Downloaders
{
    public class MRADownloader : MusicDownloaderClient
    {
        public override bool WriteMetadata => true;

        public MRADownloader(NewMusic Music, HttpClient http = null) : base(Music, http)
        {
        }

        protected override DirectoryInfo GetDownloadDirectory()
        {
            if (string.IsNullOrEmpty(Files.Mp3DownloadPath))
            {
                SettingsPageNew.Instance.SelectDownloadPath(this);
                // The setting is read again after the picker. Returning null here makes Download
                // fail with "Please select a path".
                if (string.IsNullOrEmpty(Files.Mp3DownloadPath))
                    return null;
            }
            return new DirectoryInfo(Files.Mp3DownloadPath);

        }

        protected override async Task<string?> GetDownloadUrl(CancellationToken cancellationToken = default)
        {
            return string.Empty;
        }

        public override async Task<bool> Test()
            => true;
    }
}
