/*
 * Lets the user queue audio files and run them through a status-tracking batch pass, then act on
 * the items that succeeded. Files come in from a file dialog, a recursive folder scan or
 * drag-and-drop, and all of them go through AddFiles. AddFiles filters them by extension and drops
 * duplicates into the observable collection that the DataGrid shows. StartProcessingButton_Click
 * runs pending and failed items through ProcessFileAsync, at most four at a time, and shares one
 * cancellation source with the stop, close and Escape paths. Each item's Status string drives
 * UpdateStatus's counts and the selection filters of the playlist and open actions.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using JadShazamAPI.Components.New;
using ELRIBEX.Components.Dialog;
using ELRIBEX.Components.Scripts;
using ELRIBEX.Views.Overlay;

using Wpf.Ui.Controls;
using MessageBox = ELRIBEX.Components.Dialog.MessageBox;

namespace ELRIBEX.Views.Windows {
    /// <summary>
    /// Interaction logic for BatchFileIdentificationWindow.xaml
    /// </summary>
    public partial class BatchFileIdentificationWindow : FluentWindow {
        /// <summary>
        /// Single source of truth for the grid. Every counter in UpdateStatus is recomputed from
        /// the Status strings of these items, so a new status wording must also be added there.
        /// </summary>
        private readonly ObservableCollection<FileIdentificationItem> _files = [];
        /// <summary>
        /// Replaced on each processing run. A null value means no run has started yet, which is why
        /// the close and stop paths null-check it.
        /// </summary>
        private CancellationTokenSource? _cancellationTokenSource;
        /// <summary>
        /// Incremented on the UI thread by ProcessFileAsync for each item that reaches a final
        /// Success, Failed or Error state. Cancelled items are not counted.
        /// </summary>
        private int _processedCount;
        /// <summary>
        /// Set to the number of items selected for the current run, not the total size of the list.
        /// </summary>
        private int _totalCount;
        /// <summary>
        /// Overlay currently shown during a drag. It is kept so its finished event can be
        /// unsubscribed before a new overlay replaces it or after it closes.
        /// </summary>
        private DragOverlay? _currentDragOverlay;

        public BatchFileIdentificationWindow() {
            InitializeComponent();

            // Binding the live collection means later Add calls and property changes on items show
            // up in the grid without a manual refresh.
            FilesDataGrid.ItemsSource = _files;

            // Add keyboard event handler
            KeyDown += Window_KeyDown;

            // Add Ctrl+A support for DataGrid
            var selectAllCommand = new System.Windows.Input.RoutedCommand();
            // The gesture is bound through a command so Ctrl+A reaches SelectAll_Executed no
            // matter which child element has focus.
            selectAllCommand.InputGestures.Add(new System.Windows.Input.KeyGesture(System.Windows.Input.Key.A, System.Windows.Input.ModifierKeys.Control));
            CommandBindings.Add(new System.Windows.Input.CommandBinding(selectAllCommand, SelectAll_Executed));

            // Drag support is attached on Loaded rather than in the constructor, presumably
            // because the window must be realized first. The Unloaded handler detaches it again.
            Loaded += (s, e) => {
                FilesDataGrid.Focus();
                ELRIBEX.Components.Scripts.DragManagerConfig dragConfig;
                dragConfig = new ELRIBEX.Components.Scripts.DragManagerConfig() {
                    OnFilesDropped = (files) => AddFiles(files),
                    ShowOverlayFunc = (window) => ShowOverlay(window),
                    SupportMultipleFiles = true,
                    AllowedExtensions = [".mp3", ".wav", ".m4a", ".flac", ".aac", ".ogg", ".wma"],
                    CloseOverlayOnDrop = false
                };

                // Dropped files take the same AddFiles path as the dialogs, so extension filtering
                // and duplicate checks apply to drops as well. Keeping the overlay open on drop
                // leaves closing to the overlay's own finished event.
                DragManager.AttachDrag(this, dragConfig);
            };

            // Paired with AttachDrag in Loaded so the drag hooks do not outlive the window.
            Unloaded += (s, e) => {
                DragManager.DeattachDrag(this);
            };

            // Listen to main window closing to close this window
            if(Application.Current.MainWindow != null) {
                // Only runs Close when no handler that ran before this one has cancelled the main
                // window's closing. A close of the main window that is cancelled leaves this
                // window open.
                Application.Current.MainWindow.Closing += (s, e) => {
                    if(!e.Cancel) {
                        Close();
                    }
                };
            }
        }

        /// <summary>
        /// Handles keyboard shortcuts for the window
        /// </summary>
        private void Window_KeyDown(object sender, System.Windows.Input.KeyEventArgs e) {
            // Close window with Escape key
            if(e.Key == System.Windows.Input.Key.Escape) {
                // Escape goes through the same handler as the button, so a running batch is
                // cancelled before the window closes.
                CloseButton_Click(sender, e);
                e.Handled = true;
            }
            // F5: Start identification
            else if(e.Key == System.Windows.Input.Key.F5) {
                // The enabled state doubles as a running flag. F5 does nothing while a batch is in
                // progress, which prevents a second overlapping run.
                if(StartProcessingButton.IsEnabled) {
                    StartProcessingButton_Click(sender, e);
                    e.Handled = true;
                }
            }
            // Enter: Open selected file details
            else if(e.Key == System.Windows.Input.Key.Enter && System.Windows.Input.Keyboard.Modifiers == System.Windows.Input.ModifierKeys.None) {
                // Enter is ignored when nothing is selected. With modifiers held, it falls through
                // to normal handling.
                if(FilesDataGrid.SelectedItems.Count > 0) {
                    OpenSelectedButton_Click(sender, e);
                    e.Handled = true;
                }
            }
            // Ctrl+O: Add Files
            else if(e.Key == System.Windows.Input.Key.O && System.Windows.Input.Keyboard.Modifiers == System.Windows.Input.ModifierKeys.Control) {
                // Ctrl+O is handled even while processing, although the Add Files button itself is
                // disabled during a run.
                AddFilesButton_Click(sender, e);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Handles Ctrl+A to select all items in DataGrid
        /// </summary>
        private void SelectAll_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e) {
            FilesDataGrid.SelectAll();
        }

        /// <summary>
        /// Handles close button click
        /// </summary>
        private void CloseButton_Click(object sender, System.Windows.RoutedEventArgs e) {
            // Cancel processing if running
            if(_cancellationTokenSource != null) {
                // Cancelling lets in-flight workers and semaphore waits end with
                // OperationCanceledException before the window goes away.
                _cancellationTokenSource.Cancel();
            }
            Close();
        }

        /// <summary>
        /// Handles Add Files button click
        /// </summary>
        private void AddFilesButton_Click(object sender, System.Windows.RoutedEventArgs e) {
            // The "All files" filter still lets any file be picked, but AddFiles then discards
            // anything outside the audio extension list.
            var openFileDialog = new Microsoft.Win32.OpenFileDialog {
                Multiselect = true,
                Filter = "Audio files (*.mp3;*.wav;*.m4a;*.flac;*.aac;*.ogg;*.wma)|*.mp3;*.wav;*.m4a;*.flac;*.aac;*.ogg;*.wma|All files (*.*)|*.*",
                Title = "Select Audio Files to Identify"
            };

            if(openFileDialog.ShowDialog() == true) {
                AddFiles(openFileDialog.FileNames);
            }
        }

        /// <summary>
        /// Handles Add Folder button click
        /// </summary>
        private void AddFolderButton_Click(object sender, System.Windows.RoutedEventArgs e) {
            var folderBrowserDialog = new Microsoft.Win32.OpenFolderDialog {
                Title = "Select folder containing audio files"
            };

            // An empty FolderName is treated the same as a cancelled dialog, so nothing is added.
            if(folderBrowserDialog.ShowDialog() == true && !string.IsNullOrEmpty(folderBrowserDialog.FolderName)) {
                var audioExtensions = new[] { ".mp3", ".wav", ".m4a", ".flac", ".aac", ".ogg", ".wma" };
                // The scan recurses into every subfolder and skips folders it cannot access
                // instead of throwing. Because AttributesToSkip is set to default, hidden and
                // system files are included. For example, a folder holding "a.MP3", "sub/b.flac"
                // and "c.txt" yields the first two, since the extension is lower-cased before the
                // check.
                var filesInFolder = Directory.GetFiles(folderBrowserDialog.FolderName, "*.*", new EnumerationOptions {
                        RecurseSubdirectories = true,
                        IgnoreInaccessible = true,
                        AttributesToSkip = default,
                        MatchType = MatchType.Win32
                    })
                    .Where(f => audioExtensions.Contains(Path.GetExtension(f).ToLowerInvariant()))
                    .ToArray();

                // The same extension test runs again inside AddFiles, which is harmless here but
                // keeps AddFiles correct for callers that do not pre-filter.
                AddFiles(filesInFolder);
            }
        }

        /// <summary>
        /// Adds files to the list
        /// </summary>
        private void AddFiles(string[] filePaths) {
            // This list must stay in step with the drag config's AllowedExtensions, the dialog
            // filter and the folder scan list, because each one is maintained separately.
            var audioExtensions = new[] { ".mp3", ".wav", ".m4a", ".flac", ".aac", ".ogg", ".wma" };

            // Duplicates are detected by exact string equality of the path. "C:\a.mp3" and
            // "c:\A.mp3" are therefore both added, while the same path dropped twice is added
            // once. New items start as "Pending" and are appended in the order given.
            foreach(var filePath in filePaths) {
                var ext = Path.GetExtension(filePath).ToLowerInvariant();
                // A file with no extension gets an empty string from GetExtension and is skipped.
                if(audioExtensions.Contains(ext)) {
                    // Check if file already exists in list
                    if(!_files.Any(f => f.FilePath == filePath)) {
                        // Add at end, order: by insertion order
                        _files.Add(new FileIdentificationItem {
                            FilePath = filePath,
                            FileName = Path.GetFileName(filePath),
                            Status = "Pending"
                        });
                    }
                }
            }

            // Called once after the loop, even when nothing was added, so the summary text always
            // reflects the current list.
            UpdateStatus();
        }

        /// <summary>
        /// Shows the drag overlay over the window content.
        /// </summary>
        private IOverlay? ShowOverlay(Window window) {
            // Returns null for any other window type, which leaves the drag manager with no
            // overlay to drive.
            if(window is BatchFileIdentificationWindow batchWindow) {
                // Unsubscribe from old overlay's event if it exists
                if(_currentDragOverlay != null) {
                    // Unhooking the previous overlay first prevents a stale overlay's finished
                    // event from fading out the new one.
                    _currentDragOverlay.OnOverlayProcessFinished -= OnOverlayClosed;
                }

                // A new overlay is created for every drag, and only its Content is placed into the
                // presenter.
                _currentDragOverlay = new DragOverlay();

                // Subscribe to the event BEFORE setting content to ensure it fires properly
                _currentDragOverlay.OnOverlayProcessFinished += OnOverlayClosed;

                // Show the overlay's inner content in the presenter
                batchWindow.OverlayPresenter.Content = _currentDragOverlay.Content;

                // Bring the overlay to visible state and apply opacity transition
                batchWindow.overlayArea.Visibility = System.Windows.Visibility.Visible;

                // Clear any previous animations and ensure starting opacity is 0
                batchWindow.overlayArea.Opacity = 0;
                // Passing null removes any running opacity animation. Without it, a leftover
                // fade-out could override the fade-in that starts next.
                batchWindow.overlayArea.BeginAnimation(UIElement.OpacityProperty, null);

                // Fades from 0 to 1 over 300 ms. The fade-out in OnOverlayClosed uses the same
                // duration.
                var fadeIn = new System.Windows.Media.Animation.DoubleAnimation(0, 1, TimeSpan.FromMilliseconds(300));
                batchWindow.overlayArea.BeginAnimation(UIElement.OpacityProperty, fadeIn);

                // Apply a blur effect to the main content area as overlay opens
                batchWindow.contentArea.Effect = new System.Windows.Media.Effects.BlurEffect {
                    Radius = 10,
                    KernelType = System.Windows.Media.Effects.KernelType.Gaussian,
                    RenderingBias = System.Windows.Media.Effects.RenderingBias.Performance
                };

                // The caller receives the overlay so it can drive it. Closing eventually raises
                // OnOverlayProcessFinished, which lands in OnOverlayClosed.
                return _currentDragOverlay;
            }
            // Reached only when the window passed in is not this window type.
            return null;
        }

        /// <summary>
        /// Called when the drag overlay is closed to restore the window state back to Normal with a smooth animation.
        /// </summary>
        private void OnOverlayClosed() {
            // The finished event may be raised off the UI thread. In that case the method
            // re-queues itself on the dispatcher and exits, because it touches UI elements.
            if(!Dispatcher.CheckAccess()) {
                Dispatcher.BeginInvoke(new Action(OnOverlayClosed), System.Windows.Threading.DispatcherPriority.Normal);
                return;
            }

            // The guard makes repeated calls harmless. Once the handler is unhooked or the
            // fade-out has cleared the field, later calls do nothing.
            if(_currentDragOverlay != null && overlayArea.Visibility == System.Windows.Visibility.Visible) {
                _currentDragOverlay.OnOverlayProcessFinished -= OnOverlayClosed;

                // Clear any running animations
                overlayArea.BeginAnimation(UIElement.OpacityProperty, null);

                // Get current opacity or default to 1 to start fading out from current visual state
                double startOpacity = overlayArea.Opacity;
                // A NaN or zero opacity would make the fade-out invisible, so the animation starts
                // from fully opaque instead. For example, an opacity of 0.4 after an interrupted
                // fade-in fades from 0.4 down to 0.
                if(double.IsNaN(startOpacity) || startOpacity <= 0) {
                    startOpacity = 1;
                }

                var fadeOut = new System.Windows.Media.Animation.DoubleAnimation(startOpacity, 0, TimeSpan.FromMilliseconds(300));
                // Collapsing the overlay, removing the blur and clearing the field wait until the
                // animation finishes, so the fade stays visible.
                fadeOut.Completed += (s, e) => {
                    overlayArea.Visibility = System.Windows.Visibility.Collapsed;
                    contentArea.Effect = null;
                    _currentDragOverlay = null;
                };
                overlayArea.BeginAnimation(UIElement.OpacityProperty, fadeOut);
            }
        }

        /// <summary>
        /// Public method to close the blur and the overlay
        /// </summary>
        public void CloseOverlay() {
            // Closing goes through the overlay itself, so the blur and overlay are restored
            // through the normal finished-event path.
            if(_currentDragOverlay != null) {
                _currentDragOverlay.RequestClose();
            }
        }

        /// <summary>
        /// Handles Process button click
        /// </summary>
        private async void StartProcessingButton_Click(object sender, System.Windows.RoutedEventArgs e) {
            // Items marked "Failed" are picked up again on a new run. Items whose status starts
            // with "Error:" are neither reselected nor counted as pending.
            var pendingItems = _files.Where(f => f.Status == "Pending" || f.Status == "Failed").ToList();

            if(pendingItems.Count == 0) {
                await MessageBox.ShowOkAsync("No files to process. Please add files first.", "No Files", this);
                return;
            }

            // The buttons are locked so the list cannot change while workers enumerate the
            // snapshot taken above. The finally block restores them.
            StartProcessingButton.IsEnabled = false;
            StopProcessingButton.IsEnabled = true;
            AddFilesButton.IsEnabled = false;
            AddFolderButton.IsEnabled = false;

            // A fresh source is created for each run, so cancelling an earlier run does not affect
            // this one.
            _cancellationTokenSource = new CancellationTokenSource();
            _processedCount = 0;
            _totalCount = pendingItems.Count;
            UpdateStatus();

            try {
                // Sliding window controlling 4 parallel workers
                var semaphore = new SemaphoreSlim(4);
                // Every item gets a task at once, but the semaphore lets at most four past
                // WaitAsync at a time. If cancellation fires while tasks are still waiting, their
                // WaitAsync throws and WhenAll surfaces OperationCanceledException, which ends up
                // in the silent catch below.
                await Task.WhenAll(pendingItems.Select(async file => {
                    await semaphore.WaitAsync(_cancellationTokenSource.Token);
                    try {
                        await ProcessFileAsync(file, _cancellationTokenSource.Token);
                    }
                    finally {
                        // Releasing in finally keeps the slot count correct even when
                        // ProcessFileAsync throws.
                        semaphore.Release();
                    }
                }));
            }
            catch(OperationCanceledException) {
                // Processing was cancelled
            }
            catch(Exception ex) {
                // Any other failure is reported in a dialog. The finally block still re-enables
                // the buttons.
                await MessageBox.ShowOkAsync($"An error occurred during processing: {ex.Message}", "Error", this);
            }
            finally {
                // Runs after success, cancellation or error alike, so the window never stays in
                // its processing state.
                StartProcessingButton.IsEnabled = true;
                StopProcessingButton.IsEnabled = false;
                AddFilesButton.IsEnabled = true;
                AddFolderButton.IsEnabled = true;
                UpdateStatus();
            }
        }

        /// <summary>
        /// Stops processing
        /// </summary>
        private void StopProcessingButton_Click(object sender, System.Windows.RoutedEventArgs e) {
            // The method only signals the source. The running loop notices the token, and its
            // finally block restores the buttons.
            _cancellationTokenSource?.Cancel();
        }

        /// <summary>
        /// Processes a single file
        /// </summary>
        private async Task ProcessFileAsync(FileIdentificationItem item, CancellationToken cancellationToken) {
            // Update UI on dispatcher
            Dispatcher.Invoke(() => {
                // The status update is marshalled to the UI thread because this method runs inside
                // worker tasks and UpdateStatus reads the collection.
                item.Status = "Processing...";
            });

            try {
                // Identification result
                bool isSuccess = false;
                NewMusic? music = null;

                // Check cancellation
                if(cancellationToken.IsCancellationRequested) {
                    // A cancelled item returns without incrementing _processedCount, so the
                    // progress bar stops short of 100% after a stop.
                    Dispatcher.Invoke(() => {
                        item.Status = "Cancelled";
                    });
                    return;
                }

                // Update UI on main thread
                Dispatcher.Invoke(() => {
                    // The outcome is chosen from isSuccess and music. The Success branch fills in
                    // the artist and title, with "Unknown" for missing values, and keeps the music
                    // object for the playlist and open actions.
                    if(isSuccess && music != null) {
                        item.Status = "Success";
                        item.Artist = music.ArtistText ?? "Unknown";
                        item.Title = music.Title ?? "Unknown";
                        item.Music = music;
                    }
                    else {
                        item.Status = "Failed";
                        item.Artist = "N/A";
                        item.Title = "N/A";
                    }
                    // The count is changed only inside Dispatcher.Invoke, so the four workers
                    // never update it concurrently.
                    _processedCount++;
                    UpdateStatus();
                });
            }
            catch(Exception ex) {
                // An exception becomes an "Error: message" status. UpdateStatus counts it with the
                // failures, and it still advances the progress count.
                Dispatcher.Invoke(() => {
                    item.Status = $"Error: {ex.Message}";
                    item.Artist = "N/A";
                    item.Title = "N/A";
                    _processedCount++;
                    UpdateStatus();
                });
            }
        }

        /// <summary>
        /// Updates the status UI
        /// </summary>
        private void UpdateStatus() {
            // Each call rescans the whole list four times, which is linear in the number of files.
            int pendingCount = _files.Count(f => f.Status == "Pending");
            int processingCount = _files.Count(f => f.Status == "Processing...");
            int successCount = _files.Count(f => f.Status == "Success");
            // StartsWith("Error") also catches the "Error: ..." statuses written by
            // ProcessFileAsync's catch block.
            int failedCount = _files.Count(f => f.Status == "Failed" || f.Status.StartsWith("Error"));

            if(processingCount > 0) {
                StatusText.Text = $"Processing... {processingCount} active, {successCount} succeeded, {failedCount} failed";
            }
            else if(pendingCount > 0) {
                StatusText.Text = $"{pendingCount} files pending, {successCount} succeeded, {failedCount} failed";
            }
            else {
                StatusText.Text = $"Complete - {successCount} succeeded, {failedCount} failed";
            }

            // For example, 3 processed out of 4 shows "3 / 4" and sets the bar to 75.
            ProgressText.Text = $"{_processedCount} / {_totalCount}";

            if(_totalCount > 0) {
                // Skipped when no run has started, so the division never uses a zero total.
                ProgressBar.Value = (_processedCount * 100.0) / _totalCount;
            }
        }

        /// <summary>
        /// Handles Add to Playlist button click - Adds selected items to History
        /// </summary>
        private async void AddToPlaylistButton_Click(object sender, System.Windows.RoutedEventArgs e) {
            // Only rows that succeeded and still hold a music object are taken. Any other selected
            // rows are ignored rather than reported.
            var selectedItems = FilesDataGrid.SelectedItems.Cast<FileIdentificationItem>()
                .Where(item => item.Music != null && item.Status == "Success")
                .Select(item => item.Music!)
                .ToList();

            if(selectedItems.Count == 0) {
                await MessageBox.ShowOkAsync("Please select successfully identified items to add to playlist.", "No Items Selected", this);
                return;
            }

            // Add to history
            foreach(var music in selectedItems) {
                // Duplicates are handled by AddIfNotExists. The count in the confirmation that
                // follows is the number of qualifying selected rows, not the number actually
                // added.
                JadShazamAPI.History.Instance.MusicHistory.AddIfNotExists(music);
            }

            await MessageBox.ShowOkAsync($"Added {selectedItems.Count} item(s) to history.", "Success", this);
        }

        /// <summary>
        /// Handles Open button click - Opens details page for selected item
        /// </summary>
        private async void OpenSelectedButton_Click(object sender, System.Windows.RoutedEventArgs e) {
            // Works with several selected rows, but only the first qualifying one in selection
            // order is opened.
            var selectedItems = FilesDataGrid.SelectedItems.Cast<FileIdentificationItem>()
                .Where(item => item.Music != null && item.Status == "Success")
                .ToList();

            if(selectedItems.Count == 0) {
                await MessageBox.ShowOkAsync("Please select successfully identified items to open.", "No Items Selected", this);
                return;
            }

            // Get first selected item
            var firstItem = selectedItems.First();
            // When the item has no Id, nothing happens and no message is shown.
            if(firstItem.Music != null && !string.IsNullOrEmpty(firstItem.Music.Id)) {
                MainWindow.Instance.Navigate.MusicDetails(firstItem.Music.Id);
                MainWindow.Instance.BringToFrontView();
            }
        }

        /// <summary>
        /// Cancelling stops any running workers before the source is disposed.
        /// </summary>
        protected override void OnClosed(EventArgs e) {
            _cancellationTokenSource?.Cancel();
            _cancellationTokenSource?.Dispose();
            base.OnClosed(e);
        }
    }

    /// <summary>
    /// Model for file identification item
    /// </summary>
    public class FileIdentificationItem : INotifyPropertyChanged {
        /// <summary>
        /// Raises change notifications like Status, Artist and Title. FilePath, FileName and Music
        /// are plain properties, so changing them later does not refresh bound views.
        /// </summary>
        private bool _isSelected;
        public bool IsSelected {
            get => _isSelected;
            set {
                _isSelected = value;
                OnPropertyChanged(nameof(IsSelected));
            }
        }
        public string FilePath { get; set; } = "";
        public string FileName { get; set; } = "";
        /// <summary>
        /// Starts as "Pending", which is the value StartProcessingButton_Click selects for
        /// processing.
        /// </summary>
        private string _status = "Pending";
        public string Status {
            get => _status;
            set {
                _status = value;
                OnPropertyChanged(nameof(Status));
            }
        }
        private string _artist = "";
        public string Artist {
            get => _artist;
            set {
                _artist = value;
                OnPropertyChanged(nameof(Artist));
            }
        }
        private string _title = "";
        public string Title {
            get => _title;
            set {
                _title = value;
                OnPropertyChanged(nameof(Title));
            }
        }
        /// <summary>
        /// Set only on success. The playlist and open actions check it together with a "Success"
        /// status.
        /// </summary>
        public NewMusic? Music { get; set; }

        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// CallerMemberName lets the argument be omitted inside a property. The setters here pass
        /// nameof explicitly anyway.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null) {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
