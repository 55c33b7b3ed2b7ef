using System.Collections.ObjectModel;
using System.Windows;
using JadShazamAPI.Components.New;
using ELRIBEX.Components.Downloaders;
using ELRIBEX.Components.Interfaces;
using ELRIBEX.Views.Windows.New;
using Lepo.i18n;
using ELRIBEX.Components.Scripts;
using DownloadResult = ELRIBEX.Components.Downloaders.Base.DownloadClient.DownloadResult;

namespace ELRIBEX.Components.Downloads
{
    /// <summary>
    /// The app's list of downloads (songs and the app update) shown by DownloadsOverlayControl.
    /// Items are changed on the UI thread; Changed is raised after every state change.
    /// </summary>
    public partial class GlobalDownloadManager
    {
        public static GlobalDownloadManager Instance { get; } = new();

        public ObservableCollection<DownloadItemViewModel> Items { get; } = new();

        private readonly Dictionary<DownloadItemViewModel, CancellationTokenSource> running = new();

        public event Action Changed;

        public void OnItemStateChanged() => Changed?.Invoke();

        /// <summary>
        /// Downloads one song as a tagged MP3 into the download folder (the details page's download
        /// action), listed first in Items; a toast tells when it is done.
        /// </summary>
        public async Task<DownloadResult> Download(NewMusic music)
        {
            var item = new DownloadItemViewModel { Music = music, IsDownloading = true, StatusText = Translator.String("downloader.starting") };
            var cts = new CancellationTokenSource();
            OnUi(() => { Items.Insert(0, item); running[item] = cts; item.LoadImage(); });
            OnItemStateChanged();

            var progress = new Progress<double>(p => item.Progress = p);
            var state = new Progress<int>(s => item.StatusText = StateText(s) ?? item.StatusText);
            DownloadResult result;
            try
            {
                result = await Mp3Downloader.DownloadMp3(music, progress, state, cts.Token);
            }
            finally
            {
                OnUi(() => running.Remove(item));
            }

            OnUi(() =>
            {
                item.IsDownloading = false;
                item.IsCompleted = result.Success;
                item.IsPaused = result.IsCancelled;
                item.FilePath = result.Success ? result.FilePath : null;
                item.Progress = result.Success ? 100 : item.Progress;
                item.StatusText = result.Success ? Translator.String("downloader.completed")
                    : result.IsCancelled ? Translator.String("downloader.paused")
                    : Translator.String("downloader.error1") + result.ErrorMessage;
            });
            OnItemStateChanged();
            GarmeTo.Debugg.WriteLine($"[GlobalDownloadManager] {music?.FullName}: {(result.Success ? result.FilePath : result.ErrorMessage)}");

            if (result.Success)
                _ = ToastNot.ShowAsync(music.FullName, Translator.String("downloader.completed"), null, Microsoft.Toolkit.Uwp.Notifications.ToastDuration.Short,
                    [new ToastNot.ToastButton(Translator.String("pages.musicdetails.func.download.menu.openfolder"), () => Misc.OpenUrl(System.IO.Path.GetDirectoryName(result.FilePath)))]);
            return result;
        }

        /// <summary>Stops a running download; it ends as "paused".</summary>
        public void Cancel(DownloadItemViewModel item)
        {
            if (running.TryGetValue(item, out var cts))
                cts.Cancel();
        }

        /// <summary>Opens the playlist downloader window for the songs of a list (IPlaylistable of a list page).</summary>
        public static void DownloadPlaylist(IPlaylistable playlist) =>
            BaseWindow.OpenPlaylistDownloader(playlist.GetPlaylistTitle(), playlist);

        /// <summary>Text of a Mp3Downloader state code (0 link, 1 download, 2 convert, 3 tags).</summary>
        public static string StateText(int state) => state switch
        {
            0 => Translator.String("downloader.gettingUrl"),
            1 => Translator.String("downloader.downloading"),
            2 => Translator.String("downloader.converting"),
            3 => Translator.String("downloader.writingMetadata"),
            _ => null,
        };

        private static void OnUi(Action action)
        {
            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher == null || dispatcher.CheckAccess()) action();
            else dispatcher.Invoke(action);
        }
    }
}
