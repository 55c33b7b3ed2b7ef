/*
 * Provides extension methods on NewMusic that download cover images at fixed sizes (150, 300, 500,
 * 1000 and 3000 px) and the preview audio. Each image request first looks for a cached file. If
 * none exists, the request joins a shared table of in-flight tasks keyed by track id and size, so
 * concurrent callers for the same image await one download. Each task removes its own entry when
 * it finishes. Failures come back as empty strings rather than exceptions. The Task-suffixed
 * variants start a download without awaiting it and deliver the result to a callback on the UI
 * thread.
 */
using ELRIBEX.Components.Downloaders;
using ELRIBEX.Components.Helpers;
using ELRIBEX.Components.Scripts.MusicDataDownload;
using Firebase.Auth;
using JadShazamAPI.Components.New;
using GarmeTo;
using System.Diagnostics;
using System.Numerics;

namespace ELRIBEX.Components.Scripts;

/// <summary>
/// Modern async music data downloader
/// </summary>
public static class MusicDataDownloader
{
    /// <summary>
    /// Maps "id:size" to the running download task. Entries exist only while a download is running;
    /// ExecuteDownload's finally clears them.
    /// </summary>
    static readonly System.Collections.Concurrent.ConcurrentDictionary<
   string,
   Task<string>> _inFlightDownloads = new();

    private static string GetKey(NewMusic music, int size)
    {
        // A track with Id 42 at size 300 gives "42:300"; a null track or null Id gives ":300".
        return $"{music?.Id}:{size}";
    }

    private static async Task<string> DownloadImageInternal(
        NewMusic? music,
        int size,
        ImageDownloadClient? client,
        IProgress<double>? progress,
        CancellationToken cancellationToken)
    {
        try
        {
            if (music == null)
                return string.Empty;

            // A cached file short-circuits before the in-flight table, so repeat calls for an
            // image already on disk start no task.
            if (music.IsImageDownloaded(size, out var cachedPath))
                return cachedPath;

            var key = GetKey(music, size);

            // Only the caller that creates the entry has its client, progress and token used;
            // later callers share that task, so their progress receives nothing and their token is
            // not observed. Under contention ConcurrentDictionary may run the factory more than
            // once, though only one task is stored. The removal below passes the key together with
            // this task, so it never removes a newer entry stored under the same key.
            var task = _inFlightDownloads.GetOrAdd(key, _ =>
                ExecuteDownload(
                    music,
                    size,
                    client,
                    progress,
                    cancellationToken));

            // A download that completed synchronously ran its finally before being stored, so
            // its entry is cleared here.
            if (task.IsCompleted)
                _inFlightDownloads.TryRemove(new KeyValuePair<string, Task<string>>(key, task));

            // Awaiting rethrows a failed download's exception, and the catch below turns it into
            // an empty string.
            return await task;
        }
        catch
        {
            return string.Empty;
        }
    }
    /// <summary>
    /// An external client belongs to the caller and is not disposed here; without one, a client is
    /// created for this download and disposed once it ends.
    /// </summary>
    private static async Task<string> ExecuteDownload(
    NewMusic music,
    int size,
    ImageDownloadClient? externalClient,
    IProgress<double>? progress,
    CancellationToken cancellationToken)
    {
        try
        {
            if (externalClient != null)
                return await externalClient.DownloadImage(
                    size,
                    progress,
                    cancellationToken);

            using var client = new ImageDownloadClient(music);

            return await client.DownloadImage(
                size,
                progress,
                cancellationToken);
        }
        finally
        {
            // Runs on success, failure and cancellation alike, so a failed image can be requested
            // again.
            var key = GetKey(music, size);

            _inFlightDownloads.TryRemove(key, out _);
        }
    }
    /// <summary>
    /// Downloads high quality image (300px) - Async
    /// </summary>
    public static Task<string> DownloadHighQImage(
        this NewMusic music,
        IProgress<double>? progress = null,
        CancellationToken cancellationToken = default,
        ImageDownloadClient? client = null)
    {
        return DownloadImageInternal(
            music,
            300,
            client,
            progress,
            cancellationToken);
    }

    /// <summary>
    /// Downloads low quality image (150px) - Async
    /// </summary>
    public static Task<string> DownloadLowQImage(
        this NewMusic music,
        IProgress<double>? progress = null,
        CancellationToken cancellationToken = default,
        ImageDownloadClient? client = null)
    {
        return DownloadImageInternal(
            music,
            150,
            client,
            progress,
            cancellationToken);
    }

    /// <summary>
    /// Same flow at 500 px.
    /// </summary>
    public static Task<string> DownloadUltraQImage(
        this NewMusic music,
        IProgress<double>? progress = null,
        CancellationToken cancellationToken = default,
        ImageDownloadClient? client = null)
    {
        return DownloadImageInternal(
            music,
            500,
            client,
            progress,
            cancellationToken);
    }

    /// <summary>
    /// Same flow at 1000 px.
    /// </summary>
    public static Task<string> DownloadUltraForMp3QImage(
        this NewMusic music,
        IProgress<double>? progress = null,
        CancellationToken cancellationToken = default,
        ImageDownloadClient? client = null)
    {
        return DownloadImageInternal(
            music,
            1000,
            client,
            progress,
            cancellationToken);
    }

    /// <summary>
    /// Same flow at 3000 px.
    /// </summary>
    public static Task<string> DownloadMaxImage(
        this NewMusic music,
        IProgress<double>? progress = null,
        CancellationToken cancellationToken = default,
        ImageDownloadClient? client = null)
    {
        return DownloadImageInternal(
            music,
            3000,
            client,
            progress,
            cancellationToken);
    }

    /// <summary>
    /// Downloads both high and low quality images - Async
    /// </summary>
    public static async Task<(string lowImage, string highImage)> DownloadImages(
        this NewMusic music,
        IProgress<double>? progress = null,
        CancellationToken cancellationToken = default)
    {
        try
        {
            if (music == null)
                return (string.Empty, string.Empty);

            // One client is shared by both sizes and disposed when this method returns, which
            // happens only after both tasks have finished.
            using var client = new ImageDownloadClient(music);

            IProgress<double>? lowProgress = null;
            IProgress<double>? highProgress = null;

            // The two progress values are averaged; low at 1.0 and high at 0.5 reports 0.75.
            // Progress<T> posts each callback to the context captured when it was created, so low
            // and high are updated there.
            if (progress != null)
            {
                double low = 0;
                double high = 0;

                void Report()
                {
                    progress.Report((low + high) / 2);
                }

                lowProgress = new Progress<double>(v =>
                {
                    low = v;
                    Report();
                });

                highProgress = new Progress<double>(v =>
                {
                    high = v;
                    Report();
                });
            }

            var lowTask = music.DownloadLowQImage(
                lowProgress,
                cancellationToken,
                client);

            var highTask = music.DownloadHighQImage(
                highProgress,
                cancellationToken,
                client);

            Task<string>[] tasks = new[] { lowTask, highTask };

            // DownloadImageInternal catches its own failures, so both tasks normally complete with
            // a string, and reading Result below does not block.
            await Task.WhenAll(tasks);

            return (lowTask.Result, highTask.Result);
        }
        catch
        {
            return (string.Empty, string.Empty);
        }
    }

    /// <summary>
    /// Downloads preview MP3 file - Async
    /// </summary>
    public static Task<string> DownloadPreview(
        this NewMusic music,
        IProgress<double> progress = null,
        CancellationToken cancellationToken = default)
    {
        // A null track returns an already-completed task without creating a downloader.
        if (music == null)
            return Task.FromResult(string.Empty);

        return ExecutePreview(music, progress, cancellationToken);
    }

    // Inner async method cho DownloadPreview
    private static async Task<string> ExecutePreview(NewMusic music, IProgress<double> progress, CancellationToken cancellationToken)
    {
        // The downloader is disposed only after the awaited download ends, which is why this is a
        // separate async method.
        using var client = new PreviewDownloader(music);
        return await client.DownloadPreview(progress, cancellationToken);
    }

    public static void DownloadHighQImageTask(
     this NewMusic music,
     Action<string>? onFileDownload = null)
    {
        // Fire-and-forget: the task is discarded, and the result reaches the caller only through
        // the callback.
        _ = RunHigh(music, onFileDownload);
    }

    private static async Task RunHigh(
        NewMusic music,
        Action<string>? callback)
    {
        // Timing covers the cache check and any download, and it is logged on the UI thread
        // together with the callback.
        var sw = Stopwatch.StartNew();
        Debugg.WriteLine("[DownloadImage] High Image start " + music?.FullName);
        string result = await DownloadHighQImage(music);
        sw.Stop();
        // The callback is invoked even on failure, with an empty string; a null track also ends up
        // here with an empty result.
        App.RunOnUIAction(() =>
        {
            Debugg.WriteLine("[DownloadImage] High Image end " + music?.FullName + $" Time : {sw.ElapsedMilliseconds}");
            callback?.Invoke(result);
        });
    }

    public static void DownloadLowQImageTask(
 this NewMusic music,
 Action<string>? onFileDownload = null)
    {
        _ = RunLow(music, onFileDownload);
    }

    /// <summary>
    /// Same flow as RunHigh for the 150 px image.
    /// </summary>
    private static async Task RunLow(
        NewMusic music,
        Action<string>? callback)
    {
        var sw = Stopwatch.StartNew();
        Debugg.WriteLine("[DownloadImage] Low Image start " + music?.FullName);
        string result = await DownloadLowQImage(music);
        sw.Stop();
        App.RunOnUIAction(() =>
        {
            Debugg.WriteLine("[DownloadImage] Low Image end " + music?.FullName + $" Time : {sw.ElapsedMilliseconds}");
            callback?.Invoke(result);
        });
    }

    public static void DownloadPreviewTask(
        this NewMusic music,
        Action<string>? onFileDownload = null)
    {
        _ = RunPreview(music, onFileDownload);
    }

    private static async Task RunPreview(NewMusic music, Action<string>? callback)
    {
        // Unlike RunHigh and RunLow, a null track returns before any UI call, so the callback is
        // never invoked.
        if (music == null)
            return;

        var result =
            await music.DownloadPreview();

        App.RunOnUIAction(() =>
        {
            callback?.Invoke(result);
        });
    }
}
