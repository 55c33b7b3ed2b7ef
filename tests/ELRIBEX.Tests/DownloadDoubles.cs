// Test doubles of the app types the linked downloader names that need WPF or the app's settings file.
using JadShazamAPI.Components.New;

namespace ELRIBEX.Components.Helpers
{
    /// <summary>Download folder set by the test; cache folders under the temp folder.</summary>
    public static class Files
    {
        public static string DataFolder { get; } = Directory.CreateTempSubdirectory("elribex-data").FullName;
        public static string Mp3DownloadPath { get; set; }
        public static string FirebaseUserPath => Path.Combine(DataFolder, "firebase_user.dat");
        public static string MusicSoundcloudCachePath => Directory.CreateTempSubdirectory("elribex-sc").FullName;
        public static string MusicYoutubeCachePath => Directory.CreateTempSubdirectory("elribex-yt").FullName;
        public static string MusicSpotifyCachePath => Directory.CreateTempSubdirectory("elribex-sp").FullName;
    }

    public static class MusicExtensions
    {
        public static bool IsImageDownloaded(this NewMusic music, int size, out string path)
        {
            path = "";
            return false;
        }
    }
}

namespace ELRIBEX.Components.Scripts
{
    /// <summary>The tests' songs have no cover, so these are never reached.</summary>
    public static class MusicDataDownloader
    {
        public static Task<string> DownloadMaxImage(NewMusic music) => Task.FromResult("");
        public static Task<string> DownloadUltraForMp3QImage(NewMusic music) => Task.FromResult("");
        public static Task<(string, string)> DownloadImages(NewMusic music) => Task.FromResult(("", ""));
    }
}

namespace ELRIBEX.Views.Pages.New_2026.Settings
{
    /// <summary>No folder picker in a test: the folder stays as the test set it.</summary>
    public class SettingsPageNew
    {
        public static SettingsPageNew Instance { get; } = new();
        public void SelectDownloadPath(object caller, object x = null) { }
    }
}
