/*
 * Loads WPF bitmaps from web URLs, pack resource URIs or local files, decoding them into frozen
 * BitmapImage objects, and can write any ImageSource out as a PNG file. LoadAsync is the entry
 * point: it builds an "img:"-prefixed key and hands LoadCoreAsync to Cacher as the factory, with a
 * five-minute sliding policy. LoadCoreAsync picks a loader by path prefix; the file and HTTP
 * loaders read raw bytes, and CreateBitmap decodes them. FromFile and FromUrl wrap LoadAsync for
 * callback-style callers, while FromResource reads pack resources directly without the cache.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ELRIBEX.Components.Helpers;

public static class BitmapGetter
{
    private static readonly CachePolicy ImagePolicy = CachePolicy.Sliding(TimeSpan.FromMinutes(5));

    /// <summary>
    /// One client is shared by all HTTP loads. A request over 30 seconds, or a body above 10 * 1024
    /// * 1024 = 10,485,760 bytes, ends the load with an exception rather than a bitmap.
    /// </summary>
    private static readonly HttpClient _http = new()
    {
        Timeout = TimeSpan.FromSeconds(30),
        MaxResponseContentBufferSize = 10 * 1024 * 1024,
    };

    /// <summary>
    /// The "img:" prefix lets ClearCache remove only image entries from Cacher; for example "a.png"
    /// becomes "img:a.png".
    /// </summary>
    private static string ImageKey(string path) => "img:" + path;

    /// <summary>
    /// Looks up only the plain key for the path, so entries that LoadAsync stored with a width
    /// suffix, such as "img:a.png@200", are not found here.
    /// </summary>
    public static BitmapImage? FromCache(string key)
    {
        if (Cacher.TryGetCached(ImageKey(key), out BitmapImage? cached))
            return cached;
        return null;
    }

    /// <summary>
    /// Removes every Cacher entry whose key starts with "img:", including the width-suffixed ones.
    /// </summary>
    public static void ClearCache() => Cacher.ClearWhere(k => k.StartsWith("img:"));

    public static Task<BitmapImage?> LoadAsync(string path, int decodeWidth = 0)
    {
        // Null, empty or whitespace paths complete at once with null and never reach Cacher.
        if (string.IsNullOrWhiteSpace(path))
            return Task.FromResult<BitmapImage?>(null);

        // The key includes a positive decodeWidth, so each decode width is cached separately.
        var key = decodeWidth > 0 ? ImageKey(path) + "@" + decodeWidth : ImageKey(path);
        return Cacher.Cached(key, () => LoadCoreAsync(path, decodeWidth), ImagePolicy);
    }

    private static Task<BitmapImage?> LoadCoreAsync(string path, int decodeWidth)
    {
        // The match is case-insensitive, so both http and https URLs go to the HTTP loader.
        if (path.StartsWith("http", StringComparison.OrdinalIgnoreCase))
            return LoadFromHttpAsync(path, decodeWidth);

        // Resource loads are synchronous, so the result is wrapped in an already completed task;
        // decodeWidth is not applied on this path.
        if (path.StartsWith("pack://", StringComparison.OrdinalIgnoreCase))
            return Task.FromResult(LoadFromResource(path));

        return LoadFromFileAsync(path, decodeWidth);
    }

    private static async Task<BitmapImage?> LoadFromFileAsync(string path, int decodeWidth = 0)
    {
        if (!File.Exists(path))
        {
            return null;
        }

        // Only NotSupportedException is caught; I/O errors such as access denied propagate and
        // fault the returned task.
        try
        {
            // Read file bytes asynchronously first to avoid holding a file handle
            // while the bitmap is being decoded.
            byte[] data;
            // useAsync with a 64 KiB buffer lets the read run as asynchronous I/O, and
            // FileShare.Read lets other readers open the file at the same time.
            using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read, bufferSize: 65536, useAsync: true))
            {
                data = new byte[fs.Length];
                await fs.ReadAsync(data, 0, data.Length).ConfigureAwait(false);
            }
            return CreateBitmap(data, decodeWidth);
        }
        catch (NotSupportedException)
        {
            // A file the decoder cannot read yields null and stays on disk.
            return null;
        }
    }

    private static async Task<BitmapImage?> LoadFromHttpAsync(string url, int decodeWidth = 0)
    {
        // Network errors and non-success status codes are not caught here; they fault the task,
        // and FromFile's continuation then passes null to its callback.
        var response = await _http.GetAsync(url).ConfigureAwait(false);
        // Throws HttpRequestException for any non-2xx status before the body is read.
        response.EnsureSuccessStatusCode();
        var data = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
        return CreateBitmap(data, decodeWidth);
    }

    /// <summary>
    /// The result is not cached, so each call decodes the resource again. Any exception, such as a
    /// malformed URI or a missing resource, is swallowed and yields null.
    /// </summary>
    private static BitmapImage? LoadFromResource(string packUri)
    {
        try
        {
            var bitmap = new BitmapImage();
            bitmap.BeginInit();
            bitmap.UriSource = new Uri(packUri);
            // OnLoad decodes the image fully during EndInit, so nothing stays tied to the resource
            // stream.
            bitmap.CacheOption = BitmapCacheOption.OnLoad;
            bitmap.EndInit();
            // Freezing makes the bitmap read-only and usable from threads other than the one that
            // created it.
            bitmap.Freeze();
            return bitmap;
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>
    /// This is the shared decode step for file and HTTP bytes. Decoder errors thrown by EndInit
    /// propagate to the caller.
    /// </summary>
    private static BitmapImage? CreateBitmap(byte[] data, int decodeWidth = 0)
    {
        var bitmap = new BitmapImage();
        using var ms = new MemoryStream(data, writable: false);
        bitmap.BeginInit();
        // OnLoad is required because the MemoryStream is disposed when this method returns, so the
        // pixels must be read during EndInit.
        bitmap.CacheOption = BitmapCacheOption.OnLoad;
        bitmap.StreamSource = ms;
        // Only the width is set, so WPF scales the height to keep the aspect ratio; a 2000×1000
        // image with decodeWidth 200 decodes to 200×100.
        if (decodeWidth > 0) // C#: decode at display resolution instead of full size
            bitmap.DecodePixelWidth = decodeWidth;
        bitmap.EndInit();
        bitmap.Freeze(); // C#: thread-safe, allows cross-thread rendering
        return bitmap;
    }

    #region Sync convenience methods (backward compatible)

    /// <summary>
    /// A cache hit on the plain key calls onLoaded at once on the caller's thread. Otherwise the
    /// load runs and the result is posted through App.RunOnUIAction.
    /// </summary>
    public static void FromFile(
        string path,
        int decodeWidth,
        Action<BitmapImage?> onLoaded,
        string sender = ""
    )
    {
        // A null or empty path skips the lookup and goes to LoadAsync, which completes with null.
        if (!string.IsNullOrEmpty(path))
        {
            var cached = FromCache(path);
            if (cached != null)
            {
                onLoaded(cached);
                return;
            }
        }

        // ExecuteSynchronously runs the continuation on the thread that completes the load, which
        // then hands off to App.RunOnUIAction.
        _ = LoadAsync(path, decodeWidth).ContinueWith(
            t =>
                App.RunOnUIAction(() =>
                {
                    // Reading t.Result on a faulted or cancelled task would throw inside the
                    // continuation, so both cases are checked first.
                    onLoaded(t.Exception == null && !t.IsCanceled ? t.Result : null);
                }),
            TaskContinuationOptions.ExecuteSynchronously
        );
    }

    /// <summary>
    /// Fire-and-forget URL load (calls back on UI thread).
    /// </summary>
    public static void FromUrl(string url, Action<BitmapImage?> onLoaded) =>
        FromFile(url, 0, onLoaded);

    /// <summary>
    /// Check if the given cache key maps to the same image as the one provided.
    /// If the key is no longer cached, the image is accepted.
    /// </summary>
    public static bool IsSame(string key, BitmapImage? image)
    {
        // A missing key or a null image never counts as a match.
        if (string.IsNullOrEmpty(key) || image == null)
            return false;

        var cached = FromCache(key);
        // The comparison is by reference, so a second bitmap decoded separately from the same file
        // does not match.
        return cached == null || cached == image;
    }

    /// <summary>
    /// Extension method: Save any BitmapSource as PNG (WPF version of Image.Save()).
    /// </summary>
    public static void SaveAsPng(this ImageSource imageSource, string filePath)
    {
        ArgumentNullException.ThrowIfNull(imageSource);

        BitmapSource source;

        // A BitmapSource is encoded directly; other ImageSources, such as drawings, are rendered
        // into a bitmap first.
        if (imageSource is BitmapSource bitmapSource)
        {
            source = bitmapSource;
        }
        else
        {
            // Sizes are rounded up so no fractional edge is cut off; for example a width of 100.2
            // gives a 101-pixel target.
            int width = (int)Math.Ceiling(imageSource.Width);
            int height = (int)Math.Ceiling(imageSource.Height);

            var drawingVisual = new DrawingVisual();
            using (var drawingContext = drawingVisual.RenderOpen())
            {
                drawingContext.DrawImage(imageSource, new System.Windows.Rect(0, 0, width, height));
            }

            // Rendering at 96 DPI makes one device-independent unit equal one pixel, in
            // premultiplied BGRA with alpha.
            var renderTarget = new RenderTargetBitmap(
                width,
                height,
                96,
                96,
                System.Windows.Media.PixelFormats.Pbgra32
            );
            renderTarget.Render(drawingVisual);
            source = renderTarget;
        }

        var encoder = new PngBitmapEncoder();
        encoder.Frames.Add(BitmapFrame.Create(source));
        // FileMode.Create overwrites any existing file at filePath.
        using var stream = new FileStream(filePath, FileMode.Create, FileAccess.Write);
        encoder.Save(stream);
    }

    #endregion

    #region Backward-compatible aliases

    [Obsolete("Use LoadAsync instead.")]
    public static Task<BitmapImage?> FromFileAsync(string path, int decodeWidth = 0, string sender = "") =>
        LoadAsync(path, decodeWidth);

    [Obsolete("Use LoadAsync instead.")]
    public static Task<BitmapImage?> FromUrlAsync(string url, int decodeWidth = 0) =>
        LoadAsync(url, decodeWidth);

    public static BitmapImage? FromResource(string packUri) =>
        LoadFromResource(packUri.StartsWith("pack://", StringComparison.OrdinalIgnoreCase)
            ? packUri : "pack://application:,,,/" + packUri);

    /// <summary>
    /// Blocks the calling thread until the load finishes; GetResult rethrows the original exception
    /// rather than an AggregateException.
    /// </summary>
    [Obsolete("Use LoadAsync instead.")]
    public static BitmapImage? FromUrl(string url) =>
        LoadAsync(url).GetAwaiter().GetResult();

    /// <summary>
    /// The same blocking load, at full size and without a decode width.
    /// </summary>
    [Obsolete("Use LoadAsync instead.")]
    public static BitmapImage? FromFile(string filepath, bool isLowQ = true, string sender = "") =>
        LoadAsync(filepath).GetAwaiter().GetResult();
    #endregion
}
