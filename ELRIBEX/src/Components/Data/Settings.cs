/*
 * Holds the application's user settings as a process-wide singleton that is read from a JSON file
 * and written back on demand. The first access to Instance loads the file and sets up the song
 * history store, backing up its files when History reports a migration from old music data. It
 * also restores the chosen audio devices and adopts either the loaded object or a fresh default.
 * Save debounces writes through a timer and shared lock flags. SaveAsync copies the current device
 * ids and window geometry into the instance before serializing it.
 */
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using JadShazamAPI;
using JadShazamAPI.NewDevice;
using ELRIBEX.Components.Enums;
using ELRIBEX.Components.Helpers;
using Newtonsoft.Json;
using Wpf.Ui.Appearance;
using Wpf.Ui.Controls;
using static ELRIBEX.Components.Data.WindowSettings;

namespace ELRIBEX.Components.Data
{
    public class Settings
    {
        /// <summary>
        /// _saveLock guards _isSaving and _pendingSave, which the debounced timer callback uses to
        /// skip a tick while a write is already running.
        /// </summary>
        private static readonly object _saveLock = new();
        private static bool _isSaving = false;
        private static bool _pendingSave = false;

        public static Task GetTask()
        {
            // Touching Instance on the thread pool lets callers warm up the singleton, with its
            // file and history loading, without blocking.
            return Task.Run(() => Settings.Instance);
        }

        public static Settings Instance
        {
            get
            {
                // A null _instance builds a throwaway Settings whose Get loads the file and
                // returns the singleton.
                return _instance ?? new Settings().Get();
            }
        }
        private static Settings? _instance;
        private static System.Threading.Timer? _saveDebounceTimer;


        private Settings Get()
        {
            Load();
            new JadShazamAPI.History(
                new JadShazamAPI.Components.CompressedSaveFile(Files.HistoryPathNew, Files.HistoryPath), 
                new JadShazamAPI.Components.CompressedSaveFile(Files.LikedHistoryPathNew, Files.LikedHistoryPath), 
                new MusicSearch());
            if (JadShazamAPI.History.Instance.MigrateFromOldMusic)
            {
                CreateBackup(Files.HistoryPathNew, Files.HistoryPath);
                CreateBackup(Files.LikedHistoryPathNew, Files.LikedHistoryPath);
            }
            // Load replaces _instance when the file deserializes, and this temporary object is
            // then dropped; otherwise it becomes the singleton with default values.
            _instance ??= this;
            NewDeviceManager.Load(_instance.DesktopDeviceId, _instance.MicrophoneDeviceId);
            if (!_instance.TermsAccepted)
            {
                // Until the terms are accepted the page animation is reset to Scale, whatever the
                // file held.
                _instance.PageTransitionAnimation = PageAnimationType.Scale;
            }
            return _instance;
        }

        private void CreateBackup(string newPath, string oldPath)
        {
            CreateBackupCopy(newPath);
            CreateBackupCopy(oldPath);
        }

        private static void CreateBackupCopy(string newPath)
        {
            try
            {
                if (File.Exists(newPath))
                {
                    string fileName = Path.GetFileName(newPath);

                    string backupPath = Path.Combine(Files.BackupFolder, fileName);
                    // An existing backup is never overwritten, so the first copy taken is the one
                    // kept; copy errors are ignored.
                    if (File.Exists(backupPath))
                        return;
                    File.Copy(newPath, backupPath);
                }
            }
            catch (Exception) { }

        }

        public string? Language { get; set; }
        public bool TermsAccepted { get; set; } = false;
        public bool Recommendation_MessageHidden { get; set; } = false;
        public bool Download_IgnoreNotification { get; set; } = false;
        public string? ThemeName { get; set; }
        public string? Mp3DownloadPath { get; set; }
        public bool Close_IgnoreQuestion { get; set; } = false;
        public CloseConfirmationType Close_IgnoreAction { get; set; }
        public bool ShowedSupport { get; set; }
        public string? DesktopDeviceId { get; set; }
        public string? MicrophoneDeviceId { get; set; }
        /// <summary>
        /// One flag per category; the defaults enable all four.
        /// </summary>
        public bool[] Categories { get; set; } = [true, true, true, true];

        public SearchOnOpenType OnOpenAction { get; set; } = SearchOnOpenType.DontSearch;
        public SearchUntilType SearchUntil { get; set; } = SearchUntilType.SingleAttempt;
        public int RecommendationSearchDepth { get; set; } = 4;
        public int RecommendationPickX { get; set; } = 10;
        public bool PreferMonotoneColors { get; set; } = false;
        public bool ForceSoftwareRendering { get; set; } = false;
        public WindowSetting? WindowSettings { get; set; } = null;
        public WindowBackdropType BackdropType { get; set; } = WindowBackdropType.Mica;
        public Font LyricViewerFont { get; set; } = new();
        public System.Windows.TextAlignment LyricTextAlignment { get; set; } = System.Windows.TextAlignment.Center;
        public ApplicationTheme Theme { get; set; } = ApplicationTheme.Dark;
        public float PreviewVolume { get; set; } = 5;
        public Enums.PageAnimationType PageTransitionAnimation { get; set; } = Enums.PageAnimationType.Scale;
        public bool DiscordEnable { get; set; } = true;
        public bool RememberLocation { get; set; } = true;
        public bool RememberSize { get; set; } = true;
        public double SyncedLyricFontSize { get; set; } = 25;

        public bool EnableDynamicBackgrounds { get; set; } = true;


        /// <summary>
        /// These are public fields, not properties; Newtonsoft.Json serializes public fields as
        /// well, so the hotkeys are saved. The defaults are Ctrl+Shift+D and Ctrl+Shift+M.
        /// </summary>
        public GlobalHotKey.HotKey ListenDektopHotkey = new GlobalHotKey.HotKey(System.Windows.Input.Key.D, System.Windows.Input.ModifierKeys.Shift | System.Windows.Input.ModifierKeys.Control);
        public GlobalHotKey.HotKey ListenMicrophoneHotkey = new GlobalHotKey.HotKey(System.Windows.Input.Key.M, System.Windows.Input.ModifierKeys.Shift | System.Windows.Input.ModifierKeys.Control);
        /// <summary>
        /// Private, so outside code cannot create instances and must go through Instance.
        /// </summary>
        private Settings() { }

        public void Load()
        {
            try
            {
                if (!File.Exists(Files.SettingsPath))
                {
                    return;
                }
                using (StreamReader? sr = new StreamReader(Files.SettingsPath))
                {
                    var newInstance = JsonConvert.DeserializeObject<Settings>(sr.ReadToEnd());
                    // A file holding the JSON literal null leaves _instance unchanged; parse and
                    // read errors are swallowed.
                    if (newInstance != null)
                    {
                        _instance = newInstance;
                    }
                }
            }
            catch (Exception) { }
        }


        public void Save()
        {
            lock (_saveLock)
            {
                _pendingSave = true;
                // Cancel any existing scheduled save
                _saveDebounceTimer?.Dispose();
                // Each call disposes the pending timer and starts a new one-shot timer due in 300
                // ms, so a burst of calls produces one write 300 ms after the last.
                _saveDebounceTimer = new System.Threading.Timer(async _ =>
                {
                    lock (_saveLock)
                    {
                        // If a write is still running, this tick clears the pending flag and
                        // returns without saving.
                        if (!_pendingSave || _isSaving)
                        {
                            _pendingSave = false;
                            return;
                        }
                        _isSaving = true;
                        _pendingSave = false;
                    }

                    try
                    {
                        await SaveAsync();
                    }
                    finally
                    {
                        // The flag is cleared in finally so a failed write cannot block later
                        // saves.
                        lock (_saveLock)
                        {
                            _isSaving = false;
                        }
                    }
                }, null, 300, Timeout.Infinite);
            }
        }
        private async Task SaveAsync()
        {
            try
            {
                // The chosen devices are stored (an empty id is the system default).
                Settings.Instance.DesktopDeviceId = NewDeviceManager.DesktopDevice.SelectedDeviceId;
                Settings.Instance.MicrophoneDeviceId = NewDeviceManager.MicrophoneDevice.SelectedDeviceId;
                // Get required properties on UI thread
                App.RunOnUIAction(() =>
                {
                    Settings.Instance.WindowSettings = WindowSetting.Create(MainWindow.Instance, Settings.Instance.RememberLocation, Settings.Instance.RememberSize);
                });

                // Serializes compactly on the thread pool, then overwrites the whole settings
                // file.
                var json = await Task.Run(() => JsonConvert.SerializeObject(Settings.Instance, Formatting.None));

                await Task.Run(() =>
                {
                    using (StreamWriter? sw = new StreamWriter(Files.SettingsPath, append: false))
                    {
                        sw.Write(json);
                    }
                });
            }
            catch (Exception) { }
        }

        internal bool GetCategory(int v)
        {
            // An out-of-range index counts as enabled; with four entries, GetCategory(7) returns
            // true.
            return (v < 0 || v >= Categories.Length) || Categories[v];
        }

        internal void SetCategory(int categoryIndex, bool v)
        {
            // Out-of-range indexes are ignored rather than growing the array.
            if (categoryIndex >= 0 && categoryIndex < Categories.Length)
            {
                Categories[categoryIndex] = v;
            }
        }
    }
}
