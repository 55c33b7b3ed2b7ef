using ELRIBEX.Components.Downloads;
using ELRIBEX.Components.Helpers;
using ELRIBEX.Components.Scripts;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;
using System.IO;

namespace ELRIBEX.Views.CustomControls
{
    public partial class DownloadsOverlayControl : UserControl
    {
        public DownloadsOverlayControl()
        {
            InitializeComponent();

            // Bind the collection. GlobalDownloadManager.Instance.Items is an
            // ObservableCollection so the ItemsControl auto-updates on add/remove.
            itemsControl.ItemsSource = GlobalDownloadManager.Instance.Items;

            // Changed may be raised from a non-UI thread, so OnChanged marshals back to the
            // dispatcher before touching any element.
            GlobalDownloadManager.Instance.Changed += OnChanged;
            Refresh();
        }

        private void OnChanged()
        {
            // Invoke is synchronous: the raising thread waits until Refresh has run on the UI
            // thread.
            if (!Dispatcher.CheckAccess()) { Dispatcher.Invoke(OnChanged); return; }
            Refresh();
        }

        private void Refresh()
        {
            var items = GlobalDownloadManager.Instance.Items;

            // Show the empty hint only when there are no items at all
            emptyText.Visibility = (items.Count == 0).VisibleIfTrue(Visibility.Collapsed);

            // "Open last folder" is enabled whenever a download directory is configured
            openFolderButton.IsEnabled = !string.IsNullOrEmpty(Files.Mp3DownloadPath);
        }

        // ---------------------------------------------------------------
        // Footer buttons
        // ---------------------------------------------------------------

        private void OpenLastFolder_Click(object sender, RoutedEventArgs e)
        {
            // Find the first item whose folder can be opened
            var lastItem = GlobalDownloadManager.Instance.Items
                .FirstOrDefault(x => x.ShowOpenFolder);

            // Falls back when no item can show its folder, or when the first one that can has an
            // empty FilePath.
            if (lastItem == null || string.IsNullOrEmpty(lastItem.FilePath))
            {
                // Fall back to the configured download directory
                OpenFolder(Files.Mp3DownloadPath);
                return;
            }

            // With a file path, Explorer opens the containing folder with that file selected; the
            // folder itself is only used for the existence check.
            OpenFolder(Path.GetDirectoryName(lastItem.FilePath), lastItem.FilePath);
        }

        private static void OpenFolder(string folder, string? selectFilePath = null)
        {
            try
            {
                // An empty or missing folder does nothing, and a failed launch is swallowed, so
                // the click then has no visible effect.
                if (!string.IsNullOrEmpty(folder) && Directory.Exists(folder))
                {
                    var psi = new ProcessStartInfo
                    {
                        FileName = "explorer.exe",
                        UseShellExecute = true
                    };

                    if (!string.IsNullOrEmpty(selectFilePath))
                        psi.Arguments = $"/select,\"{selectFilePath}\"";
                    else
                        psi.Arguments = $"\"{folder}\"";

                    Process.Start(psi);
                }
            }
            catch (System.Exception)
            {
                // Silently ignore
            }
        }

        private void ClearCompleted_Click(object sender, RoutedEventArgs e)
        {
            var collection = GlobalDownloadManager.Instance.Items;

            // Walk backwards so we don't skip elements when removing
            for (int i = collection.Count - 1; i >= 0; i--)
            {
                // Only idle entries are removed; anything not idle stays in the list.
                if (collection[i].IsIdle)
                    collection.RemoveAt(i);
            }

            // The manager is told once, after all removals, rather than once per removed item.
            GlobalDownloadManager.Instance.OnItemStateChanged();
        }
    }
}
