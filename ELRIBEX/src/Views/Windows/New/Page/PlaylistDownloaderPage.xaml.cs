/*
 * Downloads every track of a playlist into the MP3 folder, with at most four running at once, and
 * shows one progress row per track. The constructor binds the rows and starts Download. Download
 * loads the tracks, builds all rows on the UI thread, then starts one task per track under a
 * semaphore. Each task runs DownloadMusicItem, which reports progress and state to its row through
 * the dispatcher. Per-track cancellation sources sit in a locked dictionary keyed by row index, so
 * OnClosing, called by the host window, can cancel them all. When every task has ended, a toast
 * reports the success count and the window closes itself unless the user cancelled.
 */
using JadShazamAPI.Components.New;
using ELRIBEX.Components;
using ELRIBEX.Components.Data;
using ELRIBEX.Components.Downloaders;
using ELRIBEX.Components.Helpers;
using ELRIBEX.Components.Interfaces;
using ELRIBEX.Components.Downloads;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Lepo.i18n;
using Microsoft.Win32;
using static ELRIBEX.Components.Downloaders.Base.DownloadClient;
using ELRIBEX.Components.Scripts;
using Wpf.Ui.Controls;

namespace ELRIBEX.Views.Windows.New.Page;

public partial class PlaylistDownloaderPage : System.Windows.Controls.Page
{
    /// <summary>
    /// Rows bound to the items control; they are added and updated only through the dispatcher.
    /// </summary>
    private readonly ObservableCollection<DownloadItemViewModel> downloadItems = new();
    private readonly IPlaylistable playlist;
    private readonly BaseWindow window;
    /// <summary>
    /// Live cancellation sources keyed by the row index as text; an entry is added when a track
    /// starts and taken out when its download attempt ends, always under a lock on this dictionary.
    /// </summary>
    private readonly Dictionary<string, CancellationTokenSource> cancellationTokens = new();
    private readonly Dictionary<string, Task> downloadTasks = new();
    /// <summary>
    /// Collects the result of each real download; its success count is the number in the final
    /// toast. Tracks already on disk add no entry.
    /// </summary>
    private List<DownloadResult> mp3Downloaders = [];
    /// <summary>
    /// IsDownloading and Cancelled together decide whether OnClosing asks for confirmation and
    /// whether the window closes itself at the end.
    /// </summary>
    private bool IsDownloading = false;
    private bool Cancelled = false;
    /// <summary>
    /// Semaphore size: a fifth track waits until one of the first four finishes.
    /// </summary>
    private const int maxConcurrent = 4;

    public PlaylistDownloaderPage(BaseWindow window, IPlaylistable playlist)
    {
        this.playlist = playlist;
        this.window = window;
        InitializeComponent();

        downloadItemsControl.ItemsSource = downloadItems;
        headerText.Text = Translator.String("playlist.downloading.title");

        Download();
    }

    private async Task Download()
    {
        IsDownloading = true;
        Cancelled = false;

        var musics = await this.playlist.GetMusicsForIPlaylistable();
        List<NewMusic> musicList = musics.ToList();
        int totalCount = musicList.Count;

        // All rows are created before any download starts, so downloadItems[i] below always
        // matches musicList[i].
        await Dispatcher.InvokeAsync(() =>
        {
            downloadItems.Clear();
            for (int i = 0; i < totalCount; i++)
            {
                var item = new DownloadItemViewModel
                {
                    Music = musicList[i],
                    Index = i,
                    TotalCount = totalCount,
                    StatusText = Translator.String("downloader.waiting")
                };
                downloadItems.Add(item);
                item.LoadImage();
            }
        });

        // A permit is taken before each task starts and given back in its finally, so a failing
        // track still frees its slot.
        var semaphore = new SemaphoreSlim(maxConcurrent);
        var downloadTasksList = new List<Task>();

        for (int i = 0; i < totalCount; i++)
        {
            // Cancelling stops new tracks from being queued; tasks already running end through
            // their tokens.
            if (Cancelled) break;

            var item = downloadItems[i];
            var music = musicList[i];

            // Waiting here holds the loop, so with four permits track 5 starts only after one of
            // tracks 1 to 4 releases.
            await semaphore.WaitAsync();
            var downloadTask = Task.Run(async () =>
            {
                try
                {
                    await DownloadMusicItem(item, music);
                }
                finally
                {
                    semaphore.Release();
                }
            });

            downloadTasksList.Add(downloadTask);
            // A 100 ms gap spaces out the starts even when permits are free.
            await Task.Delay(100);
        }

        try
        {
            // Per-track failures are already shown in their rows, so an exception gathered here is
            // swallowed and the summary still runs.
            await Task.WhenAll(downloadTasksList);
        }
        catch (Exception)
        {
        }

        IsDownloading = false;

        if (!Cancelled)
        {
            // Tracks skipped as already downloaded added no result, so they are not counted in
            // this number.
            int successCount = mp3Downloaders.Count(x => x.Success);
            await ToastNot.ShowAsync(Translator.Prepare("downloader.completed.format", successCount.ToString()), Translator.String("downloader.completed"), null, Microsoft.Toolkit.Uwp.Notifications.ToastDuration.Short, new[] { new ToastNot.ToastButton(Translator.String("pages.musicdetails.func.download.menu.openfolder"), () =>
            {
                Misc.OpenUrl(Settings.Instance.Mp3DownloadPath);
            }) });
        }

        // The window stays open two seconds so the final states can be seen; after a cancel it is
        // not closed here, because the Yes callback in OnClosing closes it.
        await Task.Delay(2000);
        Dispatcher.Invoke(() =>
        {
            if (!Cancelled)
                this.window.Close();
        });
    }

    /// <summary>
    /// Downloads one track and keeps its row updated on the UI thread. The token is registered
    /// under the row index, so OnClosing can cancel it.
    /// </summary>
    private async Task DownloadMusicItem(DownloadItemViewModel item, NewMusic music)
    {
        // A new source for each track; registering it under the row index lets OnClosing reach it.
        var cts = new CancellationTokenSource();
        lock (cancellationTokens)
            cancellationTokens[item.Index.ToString()] = cts;

        await Dispatcher.InvokeAsync(() =>
        {
            item.StatusText = Translator.String("downloader.preparing");
            item.IsDownloading = true;
            item.IsPaused = false;
        });

        FileInfo path;
        // A track already on disk skips the download: its row is marked done, metadata is written
        // again to the existing file and no token cleanup runs, since the try block is never
        // entered.
        if (music.IsMusicDownloaded(out path))
        {
            await Dispatcher.InvokeAsync(() =>
            {
                item.Progress = 100;
                item.StatusText = "Downloaded";
                item.IsCompleted = true;
                item.IsDownloading = false;
                item.FilePath = path.FullName;
            });
            await MusicDownloaderClient.WriteMetadataToFile(music, path.FullName);
            return;
        }

        try
        {
            // This runs inside Task.Run, so progress callbacks arrive on pool threads; each row
            // update is marshalled to the UI thread.
            var progress = new Progress<double>(value =>
            {
                Dispatcher.Invoke(() =>
                {
                    item.Progress = value;
                    // At 100 the status text is left for the state reporter or the final result to
                    // set.
                    if (value < 100)
                        item.StatusText = Translator.Prepare("downloader.downloading", music.FullName);
                });
            });

            var stateReporter = new Progress<int>(state =>
            {
                Dispatcher.Invoke(() =>
                {
                    // States 0 to 3 map to the four stages; any other value leaves the text
                    // unchanged.
                    switch (state)
                    {
                        case 0: item.StatusText = Translator.String("downloader.gettingUrl"); break;
                        case 1: item.StatusText = Translator.String("downloader.downloading"); break;
                        case 2: item.StatusText = Translator.String("downloader.converting"); break;
                        case 3: item.StatusText = Translator.String("downloader.writingMetadata"); break;
                    }
                });
            });

            await Dispatcher.InvokeAsync(() => { item.StatusText = Translator.String("downloader.starting"); });
            // The token lets OnClosing stop this download; a cancelled result and a thrown
            // OperationCanceledException both end with the row shown as paused.
            DownloadResult result = await Mp3Downloader.DownloadMp3(music, progress, stateReporter, cts.Token);

            mp3Downloaders.Add(result);

            await Dispatcher.InvokeAsync(() =>
            {
                if (result.Success)
                {
                    item.Progress = 100;
                    item.StatusText = "Downloaded";
                    item.IsCompleted = true;
                    item.FilePath = result.FilePath;
                }
                else if (result.IsCancelled)
                {
                    // A cancelled result is shown as paused rather than as an error.
                    item.StatusText = Translator.String("downloader.paused");
                    item.IsPaused = true;
                }
                else
                {
                    item.StatusText = Translator.String("downloader.error1") + result.ErrorMessage;
                }

                // Cleared in every result branch, so the row does not stay in the downloading
                // state.
                item.IsDownloading = false;
            });
        }
        catch (OperationCanceledException)
        {
            await Dispatcher.InvokeAsync(() =>
            {
                item.StatusText = Translator.String("downloader.paused");
                item.IsPaused = true;
                item.IsDownloading = false;
            });
        }
        catch (Exception ex)
        {
            await Dispatcher.InvokeAsync(() =>
            {
                item.StatusText = Translator.String("downloader.error1") + ex.Message;
                item.IsDownloading = false;
            });
        }
        finally
        {
            // Runs for every download attempt, so finished tracks leave the dictionary and
            // OnClosing only cancels those still running.
            lock (cancellationTokens)
                cancellationTokens.Remove(item.Index.ToString());
        }
    }

    private void OpenFileButton_Click(object sender, RoutedEventArgs e)
    {
        // The row's view model arrives in the button's CommandParameter; any other sender is
        // ignored.
        if (sender is Wpf.Ui.Controls.Button button && button.CommandParameter is DownloadItemViewModel item)
        {
            // Only a file that still exists is opened; shell execute hands it to the default app
            // for its type, and start errors are swallowed.
            if (!string.IsNullOrEmpty(item.FilePath) && File.Exists(item.FilePath))
            {
                try
                {
                    Process.Start(new ProcessStartInfo
                    {
                        FileName = item.FilePath,
                        UseShellExecute = true
                    });
                }
                catch (Exception ex)
                {
                }
            }
        }
    }

    private void OpenFolderButton_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            string folderPath = Files.Mp3DownloadPath;
            // Nothing happens when the folder path is empty or the folder no longer exists.
            if (!string.IsNullOrEmpty(folderPath) && Directory.Exists(folderPath))
            {
                Misc.OpenUrl(folderPath);
            }
        }
        catch (Exception ex)
        {
        }
    }

    /// <summary>
    /// Asks for confirmation only while downloads are running and not yet cancelled. The window
    /// stays open while the question is shown (the dialog does not block); Yes cancels every
    /// registered token and closes it.
    /// </summary>
    internal void OnClosing(System.ComponentModel.CancelEventArgs e)
    {
        // Once Cancelled is set, the second close coming from the Yes callback passes straight
        // through without asking again.
        if (!IsDownloading)
            return;
        if (Cancelled)
            return;
        // The close is stopped first; the window is closed later, only from the Yes callback.
        e.Cancel = true;
        Components.Dialog.MessageBox.ShowYesNo(Translator.String("downloader.closeConfirmation"),
            () =>
            {
                Cancelled = true;
                List<CancellationTokenSource> tokens;
                // The sources are copied under the lock and cancelled outside it, since finishing
                // tasks remove their entries at the same time.
                lock (cancellationTokens)
                    tokens = cancellationTokens.Values.ToList();
                foreach (var item in tokens)
                {
                    item.Cancel();
                }
                window.Close();
            });
    }
}
