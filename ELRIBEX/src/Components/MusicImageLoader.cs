/*
 * Concrete image loaders built on ImageLoaderBase, each deciding where a picture comes from and
 * when it counts as final. UrlImageLoader loads one URL with a 20-size preview first.
 * SmallCacheImageLoader uses a cached file when one exists, otherwise shows a 20-size thumbnail
 * while a subclass downloads its size; the low- and high-quality loaders supply only the cache
 * check and the download call. UltraQImageLoader shows any cached high- or low-quality file as a
 * preview and then fetches the 500-size image. Every result goes through PublishPreview,
 * PublishFinal or PublishDefault, and the base drops everything once a final image has been
 * applied, so the first final result wins.
 */
using JadShazamAPI.Components.New;

using ELRIBEX.Components.Helpers;
using ELRIBEX.Components.Scripts;
using System;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ELRIBEX.Components {
    /// <summary>
    /// Holds the music item and hands it to GetMusic, so image events carry it to subscribers.
    /// </summary>
    [Obsolete("Use `ImageLoaderBase` and your custom class that inherit `ImageLoaderBase` instead of `MusicImageLoader`")]
    public abstract class MusicImageLoader : ImageLoaderBase {
        protected NewMusic Music {
            get {
                return cachedMusic;
            }
        }

        protected override NewMusic? GetMusic() {
            return Music;
        }


        protected NewMusic cachedMusic;

        private readonly string _musicId;

        protected MusicImageLoader(NewMusic cachedMusic) {
            this.cachedMusic = cachedMusic;
        }

        internal void Reset() {
            base.Reset();
        }

        /// <summary>
        /// Unlike the base version, an already loaded image is delivered once and the action is not
        /// subscribed, so later reloads will not call it.
        /// </summary>
        public override void OnLoadImage(Action<NewMusic, ImageSource?> action) {
            if (IsImageLoaded) {
                action.Invoke(Music, Image);
                return;
            }
            OnImageLoaded += action;

            if (!IsLoadingImage) {
                Load();
            }

        }
        /// <summary>
        /// Same rule as above for the final-image event: once loaded, the action runs immediately
        /// and is not kept.
        /// </summary>
        public override void OnFinalImageLoaded(Action<NewMusic, ImageSource?> action) {
            if (IsImageLoaded) {
                action.Invoke(Music, Image);
                return;
            }
            OnFinalImageLoadedEvent += action;

            if (!IsLoadingImage) {
                Load();
            }
        }

    }

    public sealed class UrlImageLoader : ImageLoaderBase
    {
        private readonly string? _url;

        /// <summary>
        /// Set from image callbacks; volatile so a write in one callback is seen by reads in
        /// another.
        /// </summary>
        private volatile bool _finalSet;

        public UrlImageLoader(string? url)
        {
            _url = url;
        }

        public override void LoadImage()
        {
            if (string.IsNullOrEmpty(_url))
            {
                // Without a URL, the default is published as final straight away and no fetch
                // starts.
                PublishDefault(true);
                return;
            }

            _finalSet = false;
            // The null default image goes out as a preview first, so subscribers get an immediate
            // callback before any fetch completes.
            PublishDefault(false);

            // Small preview (same URL, preview size)
            string previewUrl = ImageSizeConverter.GetImagePath(_url, 20);
            // A preview is fetched only when the sized URL differs from the original; otherwise
            // the final fetch below covers it.
            if (!previewUrl.Equals(_url, StringComparison.Ordinal))
            {
                BitmapGetter.FromFile(previewUrl, 0, image =>
                {
                    // A preview arriving after the final image is ignored, as is one whose result
                    // does not match the requested path.
                    if (!_finalSet && BitmapGetter.IsSame(previewUrl, image))
                        PublishPreview(image);
                }, nameof(UrlImageLoader));
            }

            // Final image
            BitmapGetter.FromFile(_url, 0, image =>
            {
                // A result that does not match the requested URL ends the load with the default
                // image as final.
                if (BitmapGetter.IsSame(_url, image))
                {
                    _finalSet = true;
                    PublishFinal(image);
                }
                else
                {
                    PublishDefault(true);
                }
            }, nameof(UrlImageLoader));
        }
    }

    internal abstract class SmallCacheImageLoader : MusicImageLoader {
        protected SmallCacheImageLoader(NewMusic music) : base(music) {
        }

        /// <summary>True if this music's file already exists on disk.</summary>
        protected abstract bool TryGetCachedPath(NewMusic music, out string? cachedPath);

        /// <summary>
        /// Kicks off the download for this size class. Fires <paramref name="onComplete"/>
        /// with the path of the finished file on success, or <c>null</c> on failure.
        /// </summary>
        protected abstract void DownloadTargetImage(NewMusic music, Action<string?> onComplete);

        public override void LoadImage()
        {
            var music = Music;

            // A missing music item or image URL publishes the default as final.
            if (string.IsNullOrEmpty(music?.ImageUrl))
            {
                PublishDefault(true);
                return;
            }

            // A cache hit skips the thumbnail and goes straight to the final image.
            if (TryGetCachedPath(music, out var cachedPath))
            {
                LoadFromFile(cachedPath!, final: true);
                return;
            }

            ShowThumbnailPreview(music);

            // A null path or a file no longer on disk ends in the default image as final.
            DownloadTargetImage(music, filepath =>
            {
                if (!string.IsNullOrEmpty(filepath) && System.IO.File.Exists(filepath))
                    LoadFromFile(filepath!, final: true);
                else
                    PublishDefault(true);
            });
        }

        /// <summary>The 20px thumbnail version of the ImageUrl — shown while the real download is pending.</summary>
        private void ShowThumbnailPreview(NewMusic music)
        {
            // The 20-size URL for this song; an empty one means no preview is shown.
            string thumb = ImageSizeConverter.GetImageUrl(music, 20);
            if (string.IsNullOrEmpty(thumb)) return;

            LoadFromPath(thumb, final: false);
        }

        protected void LoadFromFile(string path, bool final)
        {
            string captured = path; // guard against the delegate outliving this call
            BitmapGetter.FromFile(captured, 0, image =>
            {
                // If the music/overlay changed mid-download, BitmapGetter.IsSame stops us clobbering the new one.
                if (BitmapGetter.IsSame(captured, image))
                {
                    // A matching image is published as final or preview according to the caller.
                    if (final) PublishFinal(image);
                    else PublishPreview(image);
                }
                else if (final)
                {
                    // A mismatch falls back to the default only for the final load; a failed
                    // preview is simply dropped.
                    PublishDefault(true);
                }
            }, GetType().Name);
        }

        private void LoadFromPath(string path, bool final)
        {
            string captured = path;
            // A single completion handler shared by the three sources below, applying the same
            // final-or-preview and mismatch rules as LoadFromFile.
            void OnLoaded(BitmapImage image)
            {
                if (BitmapGetter.IsSame(captured, image))
                {
                    if (final) PublishFinal(image);
                    else PublishPreview(image);
                }
                else if (final)
                {
                    PublishDefault(true);
                }
            }

            if (captured.StartsWith("http", StringComparison.OrdinalIgnoreCase))
                BitmapGetter.FromUrl(captured, OnLoaded);
            else if (captured.StartsWith("pack://", StringComparison.OrdinalIgnoreCase))
                OnLoaded(BitmapGetter.FromResource(captured));
            else
                BitmapGetter.FromFile(captured, 0, OnLoaded, GetType().Name);
        }
    }

    internal sealed class LowQImageLoader : SmallCacheImageLoader
    {
        public LowQImageLoader(NewMusic music) : base(music) { }

        /// <summary>
        /// A cache hit needs the downloaded flag, a non-empty path and the file actually on disk.
        /// </summary>
        protected override bool TryGetCachedPath(NewMusic music, out string? cachedPath)
            => music.IsLowQImageDownloaded(out cachedPath)
               && !string.IsNullOrEmpty(cachedPath)
               && System.IO.File.Exists(cachedPath);

        protected override void DownloadTargetImage(NewMusic music, Action<string?> onComplete)
            => MusicDataDownloader.DownloadLowQImageTask(music, onComplete);
    }

    internal sealed class HighQImageLoader : SmallCacheImageLoader
    {
        public HighQImageLoader(NewMusic music) : base(music) { }

        protected override bool TryGetCachedPath(NewMusic music, out string? cachedPath)
            => music.IsHighQImageDownloaded(out cachedPath)
               && !string.IsNullOrEmpty(cachedPath)
               && System.IO.File.Exists(cachedPath);

        protected override void DownloadTargetImage(NewMusic music, Action<string?> onComplete)
            => MusicDataDownloader.DownloadHighQImageTask(music, onComplete);
    }

    internal sealed class UltraQImageLoader : SmallCacheImageLoader
{
    // Has no on-disk size variant, so this never cache-hits — we always download, but we can
    // first show whatever smaller cached variant exists.
    public UltraQImageLoader(NewMusic music) : base(music) { }

    /// <summary>
    /// Always reports a miss, so SmallCacheImageLoader's cache path never applies to this size.
    /// </summary>
    protected override bool TryGetCachedPath(NewMusic music, out string? cachedPath)
    {
        cachedPath = string.Empty;
        return false;
    }

    protected override void DownloadTargetImage(NewMusic music, Action<string?> onComplete)
    {
        // The 500-size URL of the song's image.
        string url = ImageSizeConverter.GetImagePath(music.ImageUrl!, 500);
        if (string.IsNullOrEmpty(url)) { onComplete(null); return; }

        BitmapGetter.FromFile(url, 0, image =>
        {
            // On success the URL itself goes back as the path; a mismatch passes null.
            onComplete(BitmapGetter.IsSame(url, image) ? url : null);
        }, nameof(UltraQImageLoader));
    }

    public override void LoadImage()
    {
        var music = Music;
        if (string.IsNullOrEmpty(music?.ImageUrl))
        {
            PublishDefault(true);
            return;
        }

        // Show anything cached right away: prefer high-Q, then low-Q.
        if (music.IsHighQImageDownloaded(out var hiPath) && !string.IsNullOrEmpty(hiPath) && System.IO.File.Exists(hiPath))
            LoadFromFile(hiPath!, false);
        else if (music.IsLowQImageDownloaded(out var loPath) && !string.IsNullOrEmpty(loPath) && System.IO.File.Exists(loPath))
            LoadFromFile(loPath!, false);

        // Then fetch the full-size image.
        string url = ImageSizeConverter.GetImagePath(music.ImageUrl!, 500);
        // Without a sized URL, the default becomes final even if a cached preview was already
        // shown.
        if (string.IsNullOrEmpty(url)) { PublishDefault(true); return; }

        string captured = url;
        BitmapGetter.FromFile(captured, 0, image =>
        {
            // A mismatched result replaces any preview with the default image as final.
            if (BitmapGetter.IsSame(captured, image))
                PublishFinal(image);
            else
                PublishDefault(true);
        }, nameof(UltraQImageLoader));
    }
}
}
