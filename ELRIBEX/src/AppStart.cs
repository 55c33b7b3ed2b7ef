using ELRIBEX.Components;
using ELRIBEX.Components.Data;
using ELRIBEX.Components.Listener;
using ELRIBEX.Components.Message;
using ELRIBEX.Components.Scripts;
using ELRIBEX.Components.Scripts.UpdateSc;
using ELRIBEX.New;
using ELRIBEX.New_2026.MRA_Playlists;
using System.Windows;

namespace ELRIBEX
{
    /// <summary>
    /// The start of the program and its exit flushes.
    /// </summary>
    public partial class App
    {
        public static IMRANavigator Navigate => MainWindowNew.Instance?.Navigate;

        private static Mutex singleInstance;

        protected override void OnStartup(StartupEventArgs e)
        {
            // One app at a time: a second start (an mra: link, the shortcut) brings the running
            // window to the front and ends.
            var focusRequest = new EventWaitHandle(false, EventResetMode.AutoReset, "ELRIBEX.Focus", out _);
            singleInstance = new Mutex(true, "ELRIBEX.SingleInstance", out bool first);
            if (!first)
            {
                focusRequest.Set();
                // Nothing has been opened or loaded yet, so this start just ends.
                Environment.Exit(0);
            }
            new Thread(() =>
            {
                while (focusRequest.WaitOne())
                    RunOnUIAction(() => MainWindowNew.Instance?.BringToFront());
            }) { IsBackground = true }.Start();

            base.OnStartup(e);
            _ = Settings.Instance;
            LanguageLoader.LoadInitial();
        }

        /// <summary>
        /// The start duties, once the main window is up: first page, launch data, listener
        /// handlers, hotkeys, the mra: link scheme, server messages, the update check, drag and drop.
        /// </summary>
        internal static void OnMainWindowLoaded(MainWindowNew window)
        {
            if (started)
                return;
            started = true;
            // A song id the local lists lack is looked up online.
            JadShazamAPI.MusicSearch.OnlineLookup = id => JadShazamAPI.Components.New.MusicGetter.GetMusicAsync(new JadShazamAPI.Components.New.MusicGetterItem { ShazamId = id });
            window.ApplyNewTheme(Settings.Instance.Theme);
            Discord.Set_Enabled(Settings.Instance.DiscordEnable);
            window.Navigate.MainMenu();
            ListenerHandlers.Initialize();
            ListenerNew.ListenOnOpen();
            _ = Hotkeys.Instance;
            URLScheme.Init();
            DragManager.AttachDragWithPreviewEvents(window);
            TaskbarNotification.UpdateTaskbarNotification(true, true);
            _ = Task.Run(async () =>
            {
                await StartDataGetter.Instance.GetInitialLoad();
                await UpdateChecker.CheckForUpdate(false);
                await MessageManager.Instance.Run();
            });
        }
        private static bool started;

        /// <summary>
        /// The exit flushes, run while the main window closes (the UI thread stays free for the
        /// settings save, which reads the window on it): settings, playlists, local data, updater.
        /// </summary>
        internal static async Task ExitFlushAsync()
        {
            Settings.Instance.Save();
            await MraPlaylistControl.Instance.DisposeAsync();
            MRA.Save();
            if (StartUpdater)
            {
                await MRAUpdater.DownloadUpdate();
                MRAUpdater.StartUpdate(true);
            }
            // The settings save is debounced by 300 ms; give it time to write.
            await Task.Delay(800);
        }
    }
}
