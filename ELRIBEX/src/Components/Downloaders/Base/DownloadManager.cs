/*
 * Downloads a URL to a file by streaming into a ".tmp" file next to it and moving that into place
 * only after the whole body has been read, so the target path never receives a partial file from
 * this code. A static table keyed by target path makes requests for the same path share one
 * running task. The entry is removed when that task ends.
 */
using System.Collections.Concurrent;
using System.IO;
using System.Net.Http;

namespace ELRIBEX.Components.Downloaders.Base
{
    public static class DownloadManager
    {
        static readonly ConcurrentDictionary<string, Task<bool>> _activeDownloads = new();

        public static Task<bool> Download(HttpClient client, string url, string filePath, IProgress<double> progress = null, CancellationToken token = default)
        {
            if (string.IsNullOrWhiteSpace(url) || string.IsNullOrWhiteSpace(filePath))
                return Task.FromResult(false);

            // An existing target counts as done without any request being made.
            if (File.Exists(filePath))
                return Task.FromResult(true);

            // A caller that finds a task already stored for the path gets that task, so its own
            // progress reporter and token are not attached to the transfer.
            var task = _activeDownloads.GetOrAdd(filePath, _ =>
                DownloadInternal(client, url, filePath, progress, token));
            // A run that ended before it was stored (already-cancelled token, bad folder) would
            // otherwise stay in the table and fail every later call for this path.
            if (task.IsCompleted)
                _activeDownloads.TryRemove(new KeyValuePair<string, Task<bool>>(filePath, task));
            return task;
        }

        private static async Task<bool> DownloadInternal(HttpClient client, string url, string filePath, IProgress<double> progress, CancellationToken token)
        {
            string tempFile = filePath + ".tmp";
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(filePath));

                // ResponseHeadersRead returns once the headers arrive, so the body is read in
                // chunks instead of being buffered whole in memory.
                using var response = await client.GetAsync(
                    url,
                    HttpCompletionOption.ResponseHeadersRead,
                    token);

                response.EnsureSuccessStatusCode();


                // ContentLength is null when the server sends no length; then no progress is
                // reported at all.
                var totalBytes = response.Content.Headers.ContentLength;

                bool canReport = totalBytes.HasValue && progress != null;

                using var contentStream = await response.Content.ReadAsStreamAsync(token);

                using var fileStream = new FileStream(
                    tempFile,
                    FileMode.Create,
                    FileAccess.Write,
                    FileShare.None,
                    8192,
                    useAsync: true);

                var buffer = new byte[8192];
                long totalRead = 0;
                int bytesRead;

                while ((bytesRead = await contentStream.ReadAsync(buffer, token)) > 0)
                {
                    await fileStream.WriteAsync(buffer.AsMemory(0, bytesRead), token);
                    totalRead += bytesRead;

                    if (canReport)
                    {
                        // Percent of the announced length read so far, sent after each chunk: 4096
                        // of 16384 bytes reports 25.0.
                        var percent = (double)totalRead / totalBytes.Value * 100.0;
                        progress.Report(percent);
                    }
                }

                // Closed before the move because the stream was opened with FileShare.None and
                // would otherwise keep the temp file locked.
                fileStream.Close();

                // overwrite: true replaces a target that appeared while this download was running.
                File.Move(tempFile, filePath, overwrite: true);


                return true;
            }
            catch (Exception ex)
            {
                // Delete incomplete file
                try
                {
                    if (File.Exists(tempFile))
                        File.Delete(tempFile);
                }
                catch { }

                // A cancel by the caller is passed on, so it is not reported as a failed download.
                if (ex is OperationCanceledException && token.IsCancellationRequested)
                    throw;
                return false;
            }
            finally
            {
                // Runs after success, failure and cancellation alike, so the next call for this
                // path starts a fresh download.
                _activeDownloads.TryRemove(filePath, out _);
            }
        }
    }
}
