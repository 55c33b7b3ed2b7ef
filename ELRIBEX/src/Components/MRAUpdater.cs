/*
 * Downloads an application update and then launches it. DownloadUpdate takes its URLs from the
 * last update check, picks the auto-updater package or the full installer depending on whether an
 * updater executable is present, streams it to disk and reports each stage to registered handlers
 * as DownloadData. StartUpdate must come afterwards, because both launch paths read
 * DownloadedFile: the copied updater runs elevated with the file, current directory and relaunch
 * flag as arguments, and otherwise the downloaded file is opened through the shell. All state is
 * static and shared across callers.
 */
using GarmeTo;
using ELRIBEX.Components.Downloads;
using ELRIBEX.Components.Helpers;
using ELRIBEX.Components.Scripts;
using ELRIBEX.Components.Scripts.UpdateSc;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using System.Threading;

namespace ELRIBEX.Components {
    public class MRAUpdater {
        public static string DownloadedFile { get; private set; } = "";

        /// <summary>
        /// Replaced by a new source for every download, so CancelDownload only affects the latest
        /// one.
        /// </summary>
        static CancellationTokenSource CancellationToken;

        public enum DownloadState {
            StartingDownload,
            Downloading,
            DownloadComplete,
            DownloadCancelled,
            DownloadFailed
        }

        public struct DownloadData {
            public DownloadState State;
            public object Data;
        }

        static bool IsAutoUpdaterExists(out string path) {
            // The updater found under the current directory's "Updater" folder is copied,
            // overwriting, to the updater path, and the copy is what gets launched. A copy left
            // from an earlier run still counts as present when the source is missing.
            path = "";
            //search for updater
            string UpdaterPath = Path.Combine(Directory.GetCurrentDirectory(), "Updater", "MRAUpdater.exe");
            string DestinationPath = Path.Combine(Files.UpdaterPath, "MRAUpdater.exe");
            if (File.Exists(UpdaterPath)) {
                File.Copy(UpdaterPath, DestinationPath, true);
            }
            if (File.Exists(DestinationPath)) {
                path = DestinationPath;
                return true;
            }
            return false;
        }

        static EventHandler<DownloadData> DownloadStateHandler;
        
        public static void StartUpdate(bool launchMRAAfter) {
            try {
                // The same presence check decided which package was downloaded, so the launcher
                // chosen here matches the downloaded file.
                if (IsAutoUpdaterExists(out string path)) {
                    StartAutoUpdater(path, launchMRAAfter);
                }
                else {
                    StartMsiInstaller();
                }
            }
            catch (Exception ex) {
                // Failures, including a failed updater copy, are only logged; the caller receives
                // no result.
                Debugg.WriteLine("Laucnh update error : " + ex.ToString());
            }
        }

        static bool StartMsiInstaller() {
            try {
                // Shell execution opens the downloaded file with the program registered for its
                // type.
                Process.Start(new ProcessStartInfo(DownloadedFile) { UseShellExecute = true });
                return true;
            }
            catch (Exception ex) {
                Debugg.WriteLine("Error: " + ex.Message);
                return false;
            }
        }

        static bool StartAutoUpdater(string path, bool LaunchMraAfter) {
            string cd = Directory.GetCurrentDirectory();

            ProcessStartInfo psi = new ProcessStartInfo {
                FileName = path,
                Arguments = $"\"{DownloadedFile}\" \"{cd}\" " + (LaunchMraAfter ? "1" : "0"), // Pass parameters
                Verb = "runas", // Run as administrator
                UseShellExecute = true // Required to set Verb
            };
            try {
                // The process handle is not kept; success means only that the start did not throw,
                // and declining the elevation prompt lands in the catch below.
                Process process = Process.Start(psi);
                return true;
            }
            catch (Exception ex) {
                Debugg.WriteLine("Error: " + ex.Message);
                return false;
            }
           
        }

        public static void CancelDownload() {
            // Does nothing if no download has ever started.
            CancellationToken?.Cancel();
        }

        static void ReportState(DownloadState state, object? data = null) {
            // The sender is always null. Data is null for StartingDownload, DownloadComplete and
            // DownloadCancelled, the HTTP status code as an int for DownloadFailed, and a
            // DownloadingData for Downloading.
            DownloadStateHandler?.Invoke(null, new DownloadData() { Data = data, State = state });
        }

        public static bool IsHandlerRegistered(EventHandler<DownloadData> handler) {
            if (DownloadStateHandler == null) return false;

            Delegate[] handlers = DownloadStateHandler.GetInvocationList();
            // Delegate equality compares target and method, so the same method on the same
            // instance counts as already registered.
            foreach (var@delegate in handlers) {
                if (@delegate.Equals(handler))
                    return true;
            }
            return false;
        }
        public static void Register(EventHandler<DownloadData> StateHandler) {

            // Prevents a handler from being subscribed twice and then receiving every report
            // twice.
            if (IsHandlerRegistered(StateHandler)) return;

            DownloadStateHandler += StateHandler!;
        }
        public static void UnRegister(EventHandler<DownloadData> StateHandler) {
            // Removing a handler that was never registered leaves the list unchanged.
            DownloadStateHandler -= StateHandler!;
        }

        public static bool IsDownloadComplete { get; private set; }

        public struct DownloadingData {
            /// <summary>
            /// A fraction from 0 to 1, not a percent: 2,500,000 of 10,000,000 bytes gives 0.25, and
            /// an unknown length gives 0.
            /// </summary>
            public double Percentage; 
            public string Speed;
            public string ProgressString;
        }

        public static bool IsDownloadingUpdate {
            get;
            private set;
        } = false;

        public static async Task DownloadUpdate() {

            // Repeated calls are ignored silently while a download runs or after one has finished.
            if (IsDownloadComplete || IsDownloadingUpdate) return;
            var data = UpdateChecker.LastCheckedUpdateArgs?.Data;
            if (data == null) return;

            string updateUrl = IsAutoUpdaterExists(out string path) ? data.AutoUpdateUrl : data.InstallerUpdateUrl;
            if (string.IsNullOrEmpty(updateUrl)) return;
            // Set before the first await so a second call made meanwhile returns at the guard
            // above.
            IsDownloadingUpdate = true;

            // Track the update download
            GlobalDownloadManager.Instance.TrackUpdateDownload();


            ReportState(DownloadState.StartingDownload, null);

            // Create cancellation token source
            CancellationToken = new CancellationTokenSource();
            var token = CancellationToken.Token;
            // The local file name is the URL's last path segment, so a URL ending in "/setup.msi"
            // saves under Files.DownloadPathFormat("setup.msi").
            string fileName = Path.GetFileName(updateUrl);
            string downloadPath = Files.DownloadPathFormat(fileName);
            try {
                using HttpClient client = new HttpClient();
                HttpResponseMessage response = await client.GetAsync(updateUrl,
                    HttpCompletionOption.ResponseHeadersRead, token);
                // An error reply (e.g. 404) is no installer: fail instead of saving and later running it.
                if (!response.IsSuccessStatusCode) {
                    IsDownloadingUpdate = false;
                    ReportState(DownloadState.DownloadFailed, (int)response.StatusCode);
                    return;
                }
                // A file already at that path is taken as a finished download without reading the
                // body, although the request headers have already been fetched.
                if (File.Exists(downloadPath)) {
                    DownloadedFile = downloadPath;
                    ReportState(DownloadState.DownloadComplete);
                    IsDownloadComplete = true;
                    IsDownloadingUpdate = false;
                    return;
                }
                // Without a Content-Length header the total is -1; the percentage then stays 0 and
                // the progress string formats -1 as the total.
                long totalBytes = response.Content.Headers.ContentLength.GetValueOrDefault(-1);

                using Stream stream = await response.Content.ReadAsStreamAsync(token);

                long bytesRead = 0;
                byte[] buffer = new byte[4096];
                // Progress<T> runs its handler on the synchronization context captured here, so
                // when the download starts on the UI thread, reports reach handlers on that
                // thread.
                IProgress<(long currentRead, long speed)> progress = new Progress<(long currentRead, long speed)>(bytes => {
                    double percentage = totalBytes > 0 ? (double)bytes.currentRead / (double)totalBytes : 0; // unknown length: no percentage
                    var progressString = SizeFormatter.FormatSize(bytes.currentRead) + "/" + SizeFormatter.FormatSize(totalBytes);
                    var speed = SizeFormatter.FormatSize(bytes.speed);
                    ReportState(DownloadState.Downloading, new DownloadingData() { Percentage = percentage, Speed = speed, ProgressString = progressString });
                });
                Stopwatch? sp = Stopwatch.StartNew();
                using (FileStream fileStream = new FileStream(downloadPath, FileMode.Create, FileAccess.Write, FileShare.None, buffer.Length, true)) {
                    int readBytes;
                    // Counts bytes since the last report, so the reported speed is bytes per
                    // roughly 500 ms window, not per second: 600 KB read in one window reports 600
                    // KB.
                    int readBytesInSecond = 0;

                    while ((readBytes = await stream.ReadAsync(buffer, 0, buffer.Length, token)) > 0) {
                        if (CancellationToken.IsCancellationRequested) {
                            break;
                        }
                        await fileStream.WriteAsync(buffer, 0, readBytes, token);
                        bytesRead += readBytes;
                        readBytesInSecond += readBytes;
                        // Reports go out at most about every 500 ms; bytes read after the last
                        // report are not reported before completion.
                        if (sp.ElapsedMilliseconds >= 500) {
                            progress.Report((bytesRead, readBytesInSecond));
                            readBytesInSecond = 0;
                            sp.Restart();
                        }
                        if (CancellationToken.IsCancellationRequested) {
                            break;
                        }
                    }
                }
                // Reached both at the end of the stream and after a cancellation break; the block
                // below undoes these flags for the cancel case.
                DownloadedFile = downloadPath;
                IsDownloadComplete = true;
                sp.Stop();
                sp = null;
                IsDownloadingUpdate = false;

                // A cancelled download deletes its partial file so the path check above cannot
                // later treat it as complete.
                if (CancellationToken.IsCancellationRequested) {
                    IsDownloadingUpdate = false;
                    IsDownloadComplete = false;
                    try {
                        DownloadedFile = "";
                        File.Delete(downloadPath);
                    }
                    catch (Exception ex) {
                    }
                    Debugg.WriteLine("Canceled update download");
                }

                // Cancellation seen here gives DownloadCancelled, otherwise DownloadComplete.
                ReportState(CancellationToken.IsCancellationRequested ? DownloadState.DownloadCancelled : DownloadState.DownloadComplete);
            }
            catch (Exception ex) {
                // خطای دانلود
                IsDownloadingUpdate = false;
                // Any exception, including a token cancellation thrown from a read or write and
                // network errors, lands here and is reported as DownloadCancelled rather than
                // DownloadFailed.
                IsDownloadComplete = false;
                DownloadedFile = "";
                //clean
                File.Delete(downloadPath);
                ReportState(DownloadState.DownloadCancelled);
            }

        }


        #region Temporar


        public static async Task DownloadUpdateTest() {
        }

      



        #endregion
    }
}
