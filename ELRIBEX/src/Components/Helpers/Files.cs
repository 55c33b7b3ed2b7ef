using System.IO;
using ELRIBEX.Components.Data;

namespace ELRIBEX.Components.Helpers
{
    /// <summary>
    /// Where the app keeps its files: one data folder under the user's local application data,
    /// created on first use, with fixed file and cache names inside it.
    /// </summary>
    public static class Files
    {
        public static string DataFolder { get; } = Folder(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ELRIBEX"));

        public static string SettingsPath => Path.Combine(DataFolder, "settings.json");
        public static string HistoryPath => Path.Combine(DataFolder, "history.json");
        public static string HistoryPathNew => Path.Combine(DataFolder, "history.dat");
        public static string LikedHistoryPath => Path.Combine(DataFolder, "liked.json");
        public static string LikedHistoryPathNew => Path.Combine(DataFolder, "liked.dat");
        public static string FirebaseUserPath => Path.Combine(DataFolder, "user.dat");
        public static string MRA_DATA_FILE => Path.Combine(DataFolder, "mra.dat");
        public static string BackupFolder => Folder(Path.Combine(DataFolder, "Backups"));
        public static string CachePath => Folder(Path.Combine(DataFolder, "Cache"));
        public static string MusicSpotifyCachePath => Folder(Path.Combine(CachePath, "Spotify"));
        public static string MusicYoutubeCachePath => Folder(Path.Combine(CachePath, "Youtube"));
        public static string MusicSoundcloudCachePath => Folder(Path.Combine(CachePath, "Soundcloud"));
        public static string UpdaterPath => Folder(Path.Combine(DataFolder, "Updater"));

        /// <summary>
        /// The download folder of the MP3 downloads; the same value as Settings.Mp3DownloadPath.
        /// </summary>
        public static string? Mp3DownloadPath
        {
            get => Settings.Instance.Mp3DownloadPath;
            set
            {
                Settings.Instance.Mp3DownloadPath = value;
                Settings.Instance.Save();
            }
        }

        /// <summary>
        /// A path for a downloaded file (such as an update) in the downloads folder of the data folder.
        /// </summary>
        public static string DownloadPathFormat(string fileName) => Path.Combine(Folder(Path.Combine(DataFolder, "Downloads")), fileName);

        private static string Folder(string path)
        {
            Directory.CreateDirectory(path);
            return path;
        }
    }
}
