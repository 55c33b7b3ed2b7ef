/*
 * Keeps a list of audio files, each as a FileIdentificationItem, and identifies them in a batch
 * through MusicFinderNew, at most four at a time. Files come from the file dialog, a recursive
 * folder scan, the drag manager or the constructor, and every source goes through AddFiles, which
 * filters by supported extension and by path. Each item's Status string (Pending, Processing...,
 * Success, Failed, Error, Cancelled) is the shared state: button enabling, the retry set, the
 * status line and removal bookkeeping all compare these exact strings. The counters
 * _processedCount and _totalCount are set when a run starts, raised as each file finishes and
 * lowered when finished items are removed. Successful matches can then be opened in the details
 * view or added to the history.
 */
using JadShazamAPI;
using JadShazamAPI.Components.New;
using static JadShazamAPI.MusicFinderNew;
using Microsoft.Win32;
using ELRIBEX.Components;
using ELRIBEX.Components.Dialog;
using ELRIBEX.Components.Interfaces;
using ELRIBEX.Components.Scripts;
using ELRIBEX.New;
using ELRIBEX.Views.Pages.MusicListPage;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ELRIBEX.Views.Overlay;
using MessageBox = ELRIBEX.Components.Dialog.MessageBox;

namespace ELRIBEX.Views.Pages
{
    public partial class BatchFileIdentificationPage : Page, INavigationAware, IDragDropConfigPage
    {
        /// <summary>
        /// Binds the list to _files and subscribes to its changes before any file can be added, so
        /// every item added later gets its PropertyChanged handler. Ctrl+A and Delete are bound as
        /// page-level routed commands rather than handled in Page_KeyDown.
        /// </summary>
        public BatchFileIdentificationPage()
        {
            InitializeComponent();
            FilesListView.ItemsSource = _files;

            _files.CollectionChanged += OnFilesCollectionChanged;
            FilesListView.SelectionChanged += (s, e) => UpdateButtonStates();
            // Sets the visual state and buttons once the page's elements are loaded, including
            // when no file was ever added and CollectionChanged never fired.
            Loaded += (_, _) =>
            {
                UpdateEmptyState();
                UpdateButtonStates();
            };

            KeyDown += Page_KeyDown;

            var selectAllCommand = new RoutedCommand();
            selectAllCommand.InputGestures.Add(new KeyGesture(Key.A, ModifierKeys.Control));
            CommandBindings.Add(new CommandBinding(selectAllCommand, SelectAll_Executed));

            var deleteCommand = new RoutedCommand();
            deleteCommand.InputGestures.Add(new KeyGesture(Key.Delete));
            CommandBindings.Add(new CommandBinding(deleteCommand, Delete_Executed));
        }

        /// <summary>
        /// Chains to the parameterless constructor first, so the collection handlers are already in
        /// place when these files go through AddFiles.
        /// </summary>
        public BatchFileIdentificationPage(string[] files) : this()
        {
            AddFiles(files);
        }

        /// <summary>
        /// Dropped files reach the same AddFiles as the dialogs. AllowedExtensions gets dotted
        /// forms while AddFiles compares undotted ones, so a dot is added only where missing: "mp3"
        /// becomes ".mp3" and ".mp3" stays. The overlay stays open after a drop; OnOverlayClosed
        /// closes it once it reports being finished.
        /// </summary>
        public DragManagerConfig GetDragManagerConfig()
        {
            return new DragManagerConfig
            {
                OnFilesDropped = AddFiles,
                ShowOverlayFunc = ShowOverlay,
                SupportMultipleFiles = true,
                AllowedExtensions = ListenerNew.supportedExtensions.Select(x => x.StartsWith(".") ? x : "." + x).ToArray(),
                CloseOverlayOnDrop = false
            };
        }

        /// <summary>
        /// Created anew for each run; Stop and leaving the page cancel the current run through it.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;
        /// <summary>
        /// Files of the current run that ended as Success, Failed or Error; cancelled files are not
        /// counted.
        /// </summary>
        private int _processedCount;
        /// <summary>
        /// Files queued by the latest run; together with _processedCount it drives ProgressText and
        /// ProgressBar.
        /// </summary>
        private int _totalCount;

        private readonly ObservableCollection<FileIdentificationItem> _files = [];
        /// <summary>
        /// The drag overlay being shown, kept so its finished event can be detached and the overlay
        /// closed.
        /// </summary>
        private IOverlay _currentDragOverlay;

        public void OnNavigatedTo() { }

        /// <summary>
        /// Leaving the page cancels a running batch: queued files stop waiting and running lookups
        /// end as Cancelled.
        /// </summary>
        public void OnNavigatedFrom()
        {
            _cancellationTokenSource?.Cancel();
        }

        /// <summary>
        /// Enter starts a run only while the Start button is enabled, so it cannot begin a second
        /// run during one. O with no modifiers opens the selection, and the handler itself checks
        /// for a successful item. Ctrl+N opens the file dialog.
        /// </summary>
        private void Page_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                if (StartProcessingButton.IsEnabled)
                {
                    StartProcessingButton_Click(sender, e);
                    e.Handled = true;
                }
            }
            else if (e.Key == Key.O && Keyboard.Modifiers == ModifierKeys.None)
            {
                if (FilesListView.SelectedItems.Count > 0)
                {
                    OpenSelectedButton_Click(sender, e);
                    e.Handled = true;
                }
            }
            else if (e.Key == Key.N && Keyboard.Modifiers == ModifierKeys.Control)
            {
                AddFilesButton_Click(sender, e);
                e.Handled = true;
            }
        }

        private void SelectAll_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            FilesListView.SelectAll();
        }

        private void Delete_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            RemoveSelectedButton_Click(sender, e);
        }

        /// <summary>
        /// Keeps a PropertyChanged subscription on each listed item so status changes refresh the
        /// buttons, then refreshes the empty state, status text and buttons after any change to the
        /// list.
        /// </summary>
        private void OnFilesCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (FileIdentificationItem item in e.NewItems)
                {
                    item.PropertyChanged += Item_PropertyChanged;
                }
            }

            if (e.OldItems != null)
            {
                foreach (FileIdentificationItem item in e.OldItems)
                {
                    item.PropertyChanged -= Item_PropertyChanged;
                }
            }

            UpdateEmptyState();
            UpdateButtonStates();
        }

        private void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(FileIdentificationItem.Status))
            {
                UpdateButtonStates();
            }
        }

        /// <summary>
        /// Any item still "Processing..." disables all four buttons. Open and Add to history also
        /// need a selected Success item, Remove needs any selection, and Clear all needs a
        /// non-empty list. Start, Stop and the add buttons are not managed here but in
        /// StartProcessingButton_Click.
        /// </summary>
        private void UpdateButtonStates()
        {
            bool isProcessing = _files.Any(f => f.Status == "Processing...");
            bool hasSelection = FilesListView.SelectedItems.Count > 0;
            bool hasSuccess = FilesListView.SelectedItems.Cast<FileIdentificationItem>().Any(i => i.Status == "Success");

            OpenSelectedButton.IsEnabled = hasSuccess && !isProcessing;
            AddToPlaylistButton.IsEnabled = hasSuccess && !isProcessing;
            RemoveSelectedButton.IsEnabled = hasSelection && !isProcessing;
            ClearAllButton.IsEnabled = _files.Count > 0 && !isProcessing;
        }

        private void UpdateEmptyState()
        {
            // "Idle" is the state for an empty list and "Active" for any other; the status line is
            // refreshed along with it.
            VisualStateManager.GoToElementState(RootGrid, _files.Count == 0 ? "Idle" : "Active", useTransitions: true);
            UpdateStatus();
        }

        /// <summary>
        /// Builds an OpenFileDialog filter from undotted extensions: for ["mp3", "flac"] the
        /// pattern part is "*.mp3;*.flac", giving "Sound Files | *.mp3;*.flac" when no translated
        /// label is found.
        /// </summary>
        public static string GenerateFilterString(string[] extensions)
        {
            string filter = string.Join(";", extensions.Select(ext => $"*.{ext}"));
            string filterString = Lepo.i18n.Translator.String("listen.file.filter");
            // Both results mean no translated label was returned for the key, so the English label
            // is used instead.
            if (filterString == "listen.file.filter" || filterString == "i18n.(listen.file.filter)")
            {
                filterString = "Sound Files";
            }
            return $"{filterString} | {filter}";
        }

        /// <summary>
        /// Only existing files can be picked; the chosen paths still go through the extension and
        /// duplicate checks in AddFiles.
        /// </summary>
        private void AddFilesButton_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new OpenFileDialog
            {
                Filter = GenerateFilterString(ListenerNew.supportedExtensions),
                Multiselect = true,
                CheckFileExists = true,
                CheckPathExists = true
            };

            if (dialog.ShowDialog() == true)
            {
                AddFiles(dialog.FileNames);
            }
        }

        private void AddFolderButton_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new OpenFolderDialog
            {
                Title = Lepo.i18n.Translator.String("batch.folder.dialog.title")
            };

            if (dialog.ShowDialog() == true && !string.IsNullOrEmpty(dialog.FolderName))
            {
                var audioExtensions = ListenerNew.supportedExtensions;
                // Scans subfolders as well, skips folders it cannot read instead of failing, and
                // with AttributesToSkip set to none also includes hidden and system files. A file
                // is kept only if its extension, lowercased and without the dot, is in the
                // supported list: "Song.MP3" gives "mp3".
                var filesInFolder = Directory.GetFiles(dialog.FolderName, "*.*", new EnumerationOptions {
                        RecurseSubdirectories = true,
                        IgnoreInaccessible = true,
                        AttributesToSkip = default,
                        MatchType = MatchType.Win32
                    })
                    .Where(f => audioExtensions.Contains(Path.GetExtension(f).TrimStart('.').ToLowerInvariant()))
                    .ToArray();

                AddFiles(filesInFolder);
            }
        }

        /// <summary>
        /// Asks for confirmation and quotes the file count. result is set only by the Yes callback,
        /// so closing the dialog any other way leaves the list as it is. Clearing also resets the
        /// progress counters, which would otherwise describe files that are no longer listed.
        /// </summary>
        private async void ClearAllButton_Click(object sender, RoutedEventArgs e)
        {
            if (_files.Count == 0)
                return;

            bool result = false;
            await MessageBox.ShowYesNoAsync(
                string.Format(Lepo.i18n.Translator.String("batch.clearAll.confirmation"), _files.Count),
                () => result = true,
                title: Lepo.i18n.Translator.String("batch.clearAll.title"),
                owner: MainWindow.Instance
            );

            if (result)
            {
                _files.Clear();
                _processedCount = 0;
                _totalCount = 0;
                UpdateStatus();
            }
        }

        /// <summary>
        /// Removes the selected items, then takes them out of the progress counts so ProgressText
        /// stays consistent with the list.
        /// </summary>
        private void RemoveSelectedButton_Click(object sender, RoutedEventArgs e)
        {
            var selected = FilesListView.SelectedItems.Cast<FileIdentificationItem>().ToList();
            if (selected.Count == 0)
                return;

            foreach (var item in selected)
            {
                _files.Remove(item);
            }

            // Items that entered a run (Processing..., Success, Failed, Error) leave the total,
            // and only finished ones leave the processed count. Example: a run of 5 at 4/5 (3
            // Success, 1 Failed, 1 Processing...); removing one Success item and the Processing...
            // item gives 3/3. Items finished in an earlier run are counted too, although the
            // totals were reset when the latest run began, so both values are clamped at zero.
            _totalCount = Math.Max(0, _totalCount - selected.Count(i =>
                i.Status == "Processing..." || i.Status == "Success" || i.Status == "Failed" || i.Status == "Error"));
            _processedCount = Math.Max(0, _processedCount - selected.Count(i =>
                i.Status == "Success" || i.Status == "Failed" || i.Status == "Error"));

            UpdateStatus();
        }

        /// <summary>
        /// Single entry point for new files. A path is added only if its extension, lowercased and
        /// without the dot, is supported and no listed item has the same path string. Because
        /// _files grows inside the loop, a path repeated in the input is added once. Each Add
        /// raises CollectionChanged, which refreshes the view; the extra UpdateStatus runs only
        /// when something was added.
        /// </summary>
        private void AddFiles(string[] filePaths)
        {
            var supportedExtensions = ListenerNew.supportedExtensions;
            int addedCount = 0;

            foreach (string filePath in filePaths)
            {
                var extension = Path.GetExtension(filePath).TrimStart('.');
                if (supportedExtensions.Contains(extension.ToLowerInvariant()) &&
                    !_files.Any(f => f.FilePath == filePath))
                {
                    _files.Add(new FileIdentificationItem
                    {
                        FilePath = filePath,
                        FileName = Path.GetFileName(filePath),
                        Status = "Pending"
                    });
                    addedCount++;
                }
            }

            if (addedCount > 0)
            {
                UpdateStatus();
            }
        }

        /// <summary>
        /// Shows a drag overlay only when the target is the main window and that window is a
        /// MainWindowNew; for any other window no overlay is shown and null is returned. The
        /// handler is detached from the previous overlay first, so that overlay finishing cannot
        /// close the new one.
        /// </summary>
        private IOverlay ShowOverlay(Window window)
        {
            if (MainWindow.Instance is MainWindowNew mainWindow && window == mainWindow)
            {
                if (_currentDragOverlay != null)
                {
                    _currentDragOverlay.OnOverlayProcessFinished -= OnOverlayClosed;
                }

                _currentDragOverlay = new DragOverlay();
                _currentDragOverlay.OnOverlayProcessFinished += OnOverlayClosed;
                return mainWindow.ShowOverlay(_currentDragOverlay);
            }

            return null;
        }

        /// <summary>
        /// May be raised off the UI thread, so it re-posts itself through the dispatcher before
        /// touching the overlay. Clearing the field afterwards makes later calls do nothing until a
        /// new overlay is shown.
        /// </summary>
        private void OnOverlayClosed()
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(OnOverlayClosed));
                return;
            }

            if (_currentDragOverlay != null)
            {
                _currentDragOverlay.OnOverlayProcessFinished -= OnOverlayClosed;
                _currentDragOverlay?.RequestClose();
                _currentDragOverlay = null;
            }
        }

        /// <summary>
        /// Runs a batch over every Pending, Failed or Error item, so each new run retries earlier
        /// failures; Success and Cancelled items are left out. The supporter check comes after the
        /// empty check, so an empty list only shows a message. All list buttons are disabled for
        /// the run and restored in finally, however the run ends.
        /// </summary>
        private async void StartProcessingButton_Click(object sender, RoutedEventArgs e)
        {
            var pendingFiles = _files.Where(f => f.Status == "Pending" || f.Status == "Failed" || f.Status == "Error").ToList();
            if (pendingFiles.Count == 0)
            {
                await MessageBox.ShowOkAsync(Lepo.i18n.Translator.String("batch.noFiles.message"), Lepo.i18n.Translator.String("batch.noFiles.title"), MainWindow.Instance);
                return;
            }

            if (!await SupporterManager.EnsureIsSupporter())
            {
                return;
            }

            StartProcessingButton.IsEnabled = false;
            StopProcessingButton.IsEnabled = true;
            AddFilesButton.IsEnabled = false;
            AddFolderButton.IsEnabled = false;
            OpenSelectedButton.IsEnabled = false;
            AddToPlaylistButton.IsEnabled = false;
            ClearAllButton.IsEnabled = false;
            RemoveSelectedButton.IsEnabled = false;

            // Each run gets a fresh token, and the counters restart so progress covers only this
            // run: with 3 pending files among 8 listed, progress starts at 0 / 3.
            _cancellationTokenSource = new CancellationTokenSource();
            _processedCount = 0;
            _totalCount = pendingFiles.Count;
            UpdateStatus();

            try
            {
                // At most four files are looked up at once. Select is lazy: Task.WhenAll
                // enumerates it and starts every lambda, and each lambda then waits for a slot. On
                // Stop, files still waiting throw OperationCanceledException from WaitAsync and
                // keep their old status, while running lookups end inside ProcessFileAsync.
                var semaphore = new SemaphoreSlim(4);
                var tasks = pendingFiles.Select(async file =>
                {
                    await semaphore.WaitAsync(_cancellationTokenSource.Token);
                    try
                    {
                        await ProcessFileAsync(file, _cancellationTokenSource.Token);
                    }
                    finally
                    {
                        semaphore.Release();
                    }
                });

                await Task.WhenAll(tasks);
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                // Any other failure is shown with its message, while cancellation ends the run
                // silently.
                await MessageBox.ShowOkAsync(string.Format(Lepo.i18n.Translator.String("batch.error.processing"), ex.Message), Lepo.i18n.Translator.String("general.error"), MainWindow.Instance);
            }
            finally
            {
                // UpdateButtonStates does not cover Start, Stop and the add buttons, so they are
                // restored here; the other buttons are recomputed from the final statuses.
                StartProcessingButton.IsEnabled = true;
                StopProcessingButton.IsEnabled = false;
                AddFilesButton.IsEnabled = true;
                AddFolderButton.IsEnabled = true;
                UpdateButtonStates();
                UpdateStatus();
            }
        }

        private void StopProcessingButton_Click(object sender, RoutedEventArgs e)
        {
            _cancellationTokenSource?.Cancel();
        }

        /// <summary>
        /// Identifies one file and records the outcome on its item. Status changes go through
        /// Dispatcher.Invoke, and each change raises PropertyChanged, which refreshes the buttons.
        /// Success, Failed and Error count as processed, but Cancelled does not, so a stopped run
        /// ends below its total, for example at 6 / 10.
        /// </summary>
        private async Task ProcessFileAsync(FileIdentificationItem item, CancellationToken cancellationToken)
        {
            Dispatcher.Invoke(() => item.Status = "Processing...");

            try
            {
                // Requests only the match: extra track information and streaming links are not
                // filled in.
                var options = new FileShazamSearchOptions(item.FilePath)
                {
                    FillInformation = AsyncBoolType.False,
                    FillStreamingLinks = AsyncBoolType.False,
                    PreferNewMatcher = true
                };

                var result = await MusicFinderNew.FindMusicFromFileAsync(options, cancellationToken);
                // Stop cancels the lookup of a file already running; its result is then discarded as
                // "Cancelled".
                bool isSuccess = result.Success;
                NewMusic music = result.Track;

                if (cancellationToken.IsCancellationRequested)
                {
                    Dispatcher.Invoke(() => item.Status = "Cancelled");
                    return;
                }

                Dispatcher.Invoke(() =>
                {
                    // A file counts as matched only when the success flag is set and a track is
                    // present. A missing artist or title shows the translated unknown text, and a
                    // failed match gets dash placeholders.
                    if (isSuccess && music != null)
                    {
                        item.Music = music;
                        item.Artist = music.ArtistText ?? Lepo.i18n.Translator.String("general.unknown");
                        item.Title = music.Title ?? Lepo.i18n.Translator.String("general.unknown");
                        item.Status = "Success";
                    }
                    else
                    {
                        item.Status = "Failed";
                        item.Artist = "—";
                        item.Title = "—";
                    }

                    _processedCount++;
                    UpdateStatus();
                });
            }
            catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
            {
                // Only cancellation of this run's token ends as Cancelled; an
                // OperationCanceledException with any other cause falls through to the Error case
                // below.
                Dispatcher.Invoke(() => item.Status = "Cancelled");
            }
            catch (Exception)
            {
                Dispatcher.Invoke(() =>
                {
                    // Any other exception marks the item Error, which counts as processed and is
                    // retried by the next run.
                    item.Status = "Error";
                    item.Artist = "—";
                    item.Title = "—";
                    _processedCount++;
                    UpdateStatus();
                });
            }
        }

        /// <summary>
        /// Rebuilds the status line from the item statuses and the progress display from the run
        /// counters. The text is chosen in this order: empty list, something processing, something
        /// pending, otherwise complete. Failed, Error and Cancelled are all shown as failed.
        /// </summary>
        private void UpdateStatus()
        {
            int total = _files.Count;
            int pending = _files.Count(f => f.Status == "Pending");
            int processing = _files.Count(f => f.Status == "Processing...");
            int success = _files.Count(f => f.Status == "Success");
            int failed = _files.Count(f => f.Status == "Failed" || f.Status == "Error" || f.Status == "Cancelled");

            string separator = Lepo.i18n.Translator.String("batch.status.separator");

            if (total == 0)
            {
                StatusText.Text = Lepo.i18n.Translator.String("batch.status.idle");
            }
            else if (processing > 0)
            {
                StatusText.Text = $"{Lepo.i18n.Translator.String("batch.status.processing.before")}{processing}{Lepo.i18n.Translator.String("batch.status.processing.after")}{separator}{success}{Lepo.i18n.Translator.String("batch.status.succeeded")}{separator}{failed}{Lepo.i18n.Translator.String("batch.status.failed")}";
            }
            else if (pending > 0)
            {
                StatusText.Text = $"{total}{Lepo.i18n.Translator.String("batch.status.files")}{separator}{pending}{Lepo.i18n.Translator.String("batch.status.pending")}{separator}{success}{Lepo.i18n.Translator.String("batch.status.succeeded")}{separator}{failed}{Lepo.i18n.Translator.String("batch.status.failed")}";
            }
            else
            {
                StatusText.Text = $"{Lepo.i18n.Translator.String("batch.status.complete")}{separator}{success}{Lepo.i18n.Translator.String("batch.status.succeeded")}{separator}{failed}{Lepo.i18n.Translator.String("batch.status.failed")}";
            }

            ProgressText.Text = $"{_processedCount} / {_totalCount}";
            // The zero guard avoids 0 * 100.0 / 0, which is NaN; with 3 of 8 processed, the bar
            // shows 37.5.
            if (_totalCount > 0)
            {
                ProgressBar.Value = _processedCount * 100.0 / _totalCount;
            }
            else
            {
                ProgressBar.Value = 0;
            }
        }

        /// <summary>
        /// Adds the tracks of selected Success items to History.Instance.MusicHistory and reports
        /// how many were selected.
        /// </summary>
        private async void AddToPlaylistButton_Click(object sender, RoutedEventArgs e)
        {
            var selected = FilesListView.SelectedItems
                .Cast<FileIdentificationItem>()
                .Where(item => item.Music != null && item.Status == "Success")
                .Select(item => item.Music)
                .ToList();

            if (selected.Count == 0)
            {
                await MessageBox.ShowOkAsync(Lepo.i18n.Translator.String("batch.addToHistory.noItems.message"), Lepo.i18n.Translator.String("batch.noItemsSelected.title"), MainWindow.Instance);
                return;
            }

            // Found tracks already in the history are not added again (repeated clicks, the same
            // song in two files).
            History.Instance.MusicHistory.AddRangeIfNotExists(selected);
            await MessageBox.ShowOkAsync(string.Format(Lepo.i18n.Translator.String("batch.addToHistory.success.message"), selected.Count), Lepo.i18n.Translator.String("batch.addToHistory.success.title"), MainWindow.Instance);
        }

        /// <summary>
        /// Opens only the first selected successful item, and only if its track has a non-empty Id;
        /// otherwise nothing happens after the check. The main window is then brought to the front.
        /// </summary>
        private async void OpenSelectedButton_Click(object sender, RoutedEventArgs e)
        {
            var selected = FilesListView.SelectedItems
                .Cast<FileIdentificationItem>()
                .Where(item => item.Music != null && item.Status == "Success")
                .ToList();

            if (selected.Count == 0)
            {
                await MessageBox.ShowOkAsync(Lepo.i18n.Translator.String("batch.open.noItems.message"), Lepo.i18n.Translator.String("batch.noItemsSelected.title"), MainWindow.Instance);
                return;
            }

            var first = selected.First();
            if (first.Music != null && !string.IsNullOrEmpty(first.Music.Id))
            {
                MainWindow.Instance.Navigate.MusicDetails(first.Music, null);
                MainWindow.Instance.BringToFrontView();
            }
        }
    }
}
