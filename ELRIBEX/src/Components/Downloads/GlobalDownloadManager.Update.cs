/*
 * Shows the app update download as the first row of the download list and keeps that row in step
 * with the updater's download events. TrackUpdateDownload creates the row and registers
 * OnUpdateState with the updater once. Each state event then updates the row on the UI thread and
 * reports that an item's state changed.
 */
using Lepo.i18n;
using static ELRIBEX.Components.MRAUpdater;

namespace ELRIBEX.Components.Downloads
{
    public partial class GlobalDownloadManager
    {
        /// <summary>
        /// Kept after the download ends and replaced on the next TrackUpdateDownload.
        /// </summary>
        private DownloadItemViewModel updateItem;

        /// <summary>Lists the app update download (MRAUpdater.DownloadUpdate) and follows its state.</summary>
        public void TrackUpdateDownload()
        {
            // A second call during a running download adds no second row.
            if (updateItem != null && updateItem.IsDownloading)
                return;
            updateItem = new DownloadItemViewModel { Title = "ELRIBEX update", IsDownloading = true, StatusText = Translator.String("downloader.starting") };
            OnUi(() => Items.Insert(0, updateItem));
            // Registered once per manager; later downloads reuse the handler, which always reads
            // the current updateItem.
            if (!IsHandlerRegistered(OnUpdateState))
                Register(OnUpdateState);
            OnItemStateChanged();
        }

        private void OnUpdateState(object sender, DownloadData data)
        {
            // Captured before the UI hop, so the queued action updates this row even if a new
            // download replaces updateItem first.
            var item = updateItem;
            if (item == null) return;
            OnUi(() =>
            {
                switch (data.State)
                {
                    // The row's setter clamps the percentage to 0..100.
                    case DownloadState.Downloading when data.Data is DownloadingData d:
                        item.Progress = d.Percentage;
                        item.StatusText = d.ProgressString;
                        break;
                    case DownloadState.DownloadComplete:
                        item.Progress = 100;
                        item.IsCompleted = true;
                        item.FilePath = DownloadedFile;
                        item.IsDownloading = false;
                        item.StatusText = Translator.String("downloader.completed");
                        break;
                    // Cancelled shows the paused text and failed shows the error text; either way
                    // the row stops downloading and counts as idle.
                    case DownloadState.DownloadCancelled:
                    case DownloadState.DownloadFailed:
                        item.IsDownloading = false;
                        item.StatusText = Translator.String(data.State == DownloadState.DownloadCancelled ? "downloader.paused" : "downloader.error1");
                        break;
                }
            });
            // Runs for every event, including states the switch ignores.
            OnItemStateChanged();
        }
    }
}
