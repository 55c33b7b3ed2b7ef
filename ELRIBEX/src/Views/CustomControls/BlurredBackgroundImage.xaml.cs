/*
 * Shows a blurred copy of Source, crossfading between two stacked images whenever a new result is
 * ready. A new source is first drawn into a 32-bit premultiplied pixel buffer, scaled down so its
 * longer side is at most MaxWorkDimension. That buffer is box-blurred on a worker thread and
 * wrapped in a frozen bitmap. A counter bumped on every request lets older pipelines notice they
 * are stale and stop. The last source and its blurred result are cached, so setting the same
 * source again only crossfades back to the stored bitmap.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;

namespace ELRIBEX.Views.CustomControls
{
    public partial class BlurredBackgroundImage : UserControl
    {
        /// <summary>
        /// Changing any of the three tuning properties reprocesses the current Source even when it
        /// is cached.
        /// </summary>
        public static readonly DependencyProperty MaxWorkDimensionProperty =
            DependencyProperty.Register(nameof(MaxWorkDimension), typeof(int), typeof(BlurredBackgroundImage), new PropertyMetadata(640, OnReprocessParameterChanged));

        public static readonly DependencyProperty BlurRadiusProperty =
            DependencyProperty.Register(nameof(BlurRadius), typeof(int), typeof(BlurredBackgroundImage), new PropertyMetadata(10, OnReprocessParameterChanged));

        public static readonly DependencyProperty BlurPassesProperty =
            DependencyProperty.Register(nameof(BlurPasses), typeof(int), typeof(BlurredBackgroundImage), new PropertyMetadata(2, OnReprocessParameterChanged));

        public static readonly DependencyProperty SourceProperty =
            DependencyProperty.Register(nameof(Source), typeof(ImageSource), typeof(BlurredBackgroundImage), new PropertyMetadata(null, OnSourcePropertyChanged));

        private const double CrossfadeDurationMs = 250;

        private Image _frontImage;
        private Image _backImage;
        /// <summary>
        /// Request counter: each new request, cache hit or reset increments it, and a pipeline
        /// keeps working only while the value it was given is still current.
        /// </summary>
        private int _activeDisplayId;
        /// <summary>
        /// Paired with _cachedBlurredBitmap and compared by reference, not by image content.
        /// </summary>
        private ImageSource _cachedRawSource;
        private BitmapSource _cachedBlurredBitmap;

        private static void OnReprocessParameterChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is BlurredBackgroundImage control && control.Source != null)
            {
                control.RequestProcess(control.Source, forceRecompute: true);
            }
        }

        private static void OnSourcePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is BlurredBackgroundImage control)
            {
                control.RequestProcess(e.NewValue as ImageSource, forceRecompute: false);
            }
        }

        public BlurredBackgroundImage()
        {
            InitializeComponent();
            _frontImage = PART_ImageA;
            _backImage = PART_ImageB;
            Unloaded += (_, _) => ResetState();
        }

        public int MaxWorkDimension
        {
            get => (int)GetValue(MaxWorkDimensionProperty);
            set => SetValue(MaxWorkDimensionProperty, value);
        }

        public int BlurRadius
        {
            get => (int)GetValue(BlurRadiusProperty);
            set => SetValue(BlurRadiusProperty, value);
        }

        public int BlurPasses
        {
            get => (int)GetValue(BlurPassesProperty);
            set => SetValue(BlurPassesProperty, value);
        }

        public ImageSource Source
        {
            get => (ImageSource)GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        /// <summary>
        /// Precomputes a blur without making it the display target. Passing -1 skips the staleness
        /// checks, so the work always finishes and fills the cache, and it is shown only if Source
        /// is that same image by then.
        /// </summary>
        public void PrepareImage(ImageSource imageSource)
        {
            if (imageSource == null) return;
            if (ReferenceEquals(_cachedRawSource, imageSource) && _cachedBlurredBitmap != null) return;
            _ = RunPipelineAsync(imageSource, -1);
        }

        private void RequestProcess(ImageSource? newSource, bool forceRecompute)
        {
            if (newSource == null)
            {
                ResetState();
                return;
            }

            // On a cache hit the counter is still bumped so that any pipeline in flight for an
            // earlier source gives up instead of replacing this one.
            if (!forceRecompute && ReferenceEquals(_cachedRawSource, newSource) && _cachedBlurredBitmap != null)
            {
                Interlocked.Increment(ref _activeDisplayId);
                if (!ReferenceEquals(_frontImage.Source, _cachedBlurredBitmap))
                {
                    CrossfadeToNewBitmap(_cachedBlurredBitmap);
                }
                return;
            }

            // A forced recompute of the same source keeps the cache, so the old blur stays on
            // screen until the new one arrives.
            if (!ReferenceEquals(_cachedRawSource, newSource))
            {
                _cachedRawSource = null;
                _cachedBlurredBitmap = null;
            }

            int targetDisplayId = Interlocked.Increment(ref _activeDisplayId);
            _ = RunPipelineAsync(newSource, targetDisplayId);
        }

        /// <summary>
        /// Runs when the control is unloaded or Source becomes null. Bumping the counter makes
        /// pending pipelines drop their results.
        /// </summary>
        private void ResetState()
        {
            Interlocked.Increment(ref _activeDisplayId);
            // Removing the animation first is needed because an active animation would otherwise
            // override the Opacity assigned next.
            PART_ImageA.BeginAnimation(OpacityProperty, null);
            PART_ImageA.Opacity = 0;
            PART_ImageA.Source = null;
            PART_ImageB.BeginAnimation(OpacityProperty, null);
            PART_ImageB.Opacity = 0;
            PART_ImageB.Source = null;
            _frontImage = PART_ImageA;
            _backImage = PART_ImageB;
            _cachedRawSource = null;
            _cachedBlurredBitmap = null;
        }

        /// <summary>
        /// The back image fades in with the new bitmap while the current front fades out, and then
        /// the two fields swap roles for the next call.
        /// </summary>
        private void CrossfadeToNewBitmap(BitmapSource bitmap)
        {
            var duration = new Duration(TimeSpan.FromMilliseconds(CrossfadeDurationMs));

            _backImage.BeginAnimation(OpacityProperty, null);
            _backImage.Opacity = 0;
            _backImage.Source = bitmap;

            // HoldEnd keeps opacity at 1 once the fade-in ends instead of reverting to the base
            // value of 0.
            var fadeBackIn = new DoubleAnimation(0, 1, duration) { FillBehavior = FillBehavior.HoldEnd };
            _backImage.BeginAnimation(OpacityProperty, fadeBackIn);

            // Captured so the completion handler clears the image that was in front at this
            // moment, even after the fields have swapped.
            var capturedFront = _frontImage;
            if (capturedFront.Source != null)
            {
                var fadeFrontOut = new DoubleAnimation(capturedFront.Opacity, 0, duration) { FillBehavior = FillBehavior.HoldEnd };
                fadeFrontOut.Completed += (_, _) =>
                {
                    capturedFront.BeginAnimation(OpacityProperty, null);
                    capturedFront.Opacity = 0;
                    capturedFront.Source = null;
                };
                capturedFront.BeginAnimation(OpacityProperty, fadeFrontOut);
            }

            (_frontImage, _backImage) = (_backImage, _frontImage);
        }

        /// <summary>
        /// Pixel size, row stride and Pbgra32 pixels of the downscaled source, passed from
        /// flattening to blurring.
        /// </summary>
        private readonly struct FlattenResult
        {
            public int Width { get; }
            public int Height { get; }
            public int Stride { get; }
            public byte[]? Buffer { get; }
            public FlattenResult(int width, int height, int stride, byte[]? buffer)
            { Width = width; Height = height; Stride = stride; Buffer = buffer; }
        }

        /// <summary>
        /// Dependency properties are read up front on the calling thread, since the worker thread
        /// cannot read them. Radius and passes are clamped to at least 1. Any exception ends the
        /// pipeline with nothing shown.
        /// </summary>
        private async Task RunPipelineAsync(ImageSource input, int targetDisplayId)
        {
            try
            {
                int workDimension = MaxWorkDimension;
                int radius = Math.Max(1, BlurRadius);
                int passes = Math.Max(1, BlurPasses);

                // Rendering runs on the calling thread because it needs WPF visuals, and only the
                // pure byte blur moves to the thread pool.
                var flat = FlattenToBuffer(input, workDimension);
                if (flat.Buffer == null) return;

                if (targetDisplayId != -1 && Volatile.Read(ref _activeDisplayId) != targetDisplayId) return;

                // The check is repeated after the blur because a newer request may have arrived
                // while the worker ran.
                await Task.Run(() => BoxBlur.BlurTwoBuffer(flat.Buffer, flat.Width, flat.Height, flat.Stride, radius, passes));
                if (targetDisplayId != -1 && Volatile.Read(ref _activeDisplayId) != targetDisplayId) return;

                var bitmap = BitmapSource.Create(flat.Width, flat.Height, 96, 96, PixelFormats.Pbgra32, null, flat.Buffer, flat.Stride);
                // Freezing makes the bitmap immutable so it can be handed to the dispatcher
                // callback and the cache.
                bitmap.Freeze();

                await Dispatcher.InvokeAsync(() =>
                {
                    // The cache is refreshed even when this request is no longer current, so a
                    // later request for the same source can reuse it.
                    _cachedRawSource = input;
                    _cachedBlurredBitmap = bitmap;

                    // The second test lets a result from PrepareImage show up when its image has
                    // since become the Source.
                    if (targetDisplayId == Volatile.Read(ref _activeDisplayId) || ReferenceEquals(Source, input))
                    {
                        CrossfadeToNewBitmap(bitmap);
                    }
                }, System.Windows.Threading.DispatcherPriority.Render);
            }
            catch { }
        }

        /// <summary>
        /// Bitmaps are measured in pixels and other image sources in their Width and Height, and a
        /// missing or invalid size falls back to maxDimension. Example: 1920x1080 with 640 gives
        /// scale 1/3 and a 640x360 buffer. Images already within the limit keep their size.
        /// </summary>
        private FlattenResult FlattenToBuffer(ImageSource source, int maxDimension)
        {
            double w = (source as BitmapSource)?.PixelWidth ?? source.Width;
            double h = (source as BitmapSource)?.PixelHeight ?? source.Height;
            if (w <= 0 || double.IsNaN(w)) w = maxDimension;
            if (h <= 0 || double.IsNaN(h)) h = maxDimension;

            double maxSide = Math.Max(w, h);
            double scale = maxSide > maxDimension ? maxDimension / maxSide : 1;
            int targetW = Math.Max(1, (int)Math.Round(w * scale));
            int targetH = Math.Max(1, (int)Math.Round(h * scale));

            var drawingVisual = new DrawingVisual();
            using (var dc = drawingVisual.RenderOpen())
            {
                dc.DrawImage(source, new Rect(0, 0, targetW, targetH));
            }

            var renderTarget = new RenderTargetBitmap(targetW, targetH, 96, 96, PixelFormats.Pbgra32);
            renderTarget.Render(drawingVisual);

            // Four bytes per pixel with no row padding, so the stride equals width times 4.
            int stride = targetW * 4;
            byte[] buffer = new byte[stride * targetH];
            renderTarget.CopyPixels(buffer, stride, 0);

            return new FlattenResult(targetW, targetH, stride, buffer);
        }

        private static class BoxBlur
        {
            /// <summary>
            /// Each pass blurs data horizontally into temp and then vertically back into data, so
            /// the result always ends in the caller's buffer. Repeating passes smooths the box
            /// shape toward a softer falloff.
            /// </summary>
            public static void BlurTwoBuffer(byte[] data, int width, int height, int stride, int radius, int passes)
            {
                byte[] temp = new byte[data.Length];
                for (int i = 0; i < passes; i++)
                {
                    HorizontalPass(data, temp, width, height, stride, radius);
                    VerticalPass(temp, data, width, height, stride, radius);
                }
            }

            private static void HorizontalPass(byte[] src, byte[] dst, int width, int height, int stride, int r)
            {
                for (int y = 0; y < height; y++)
                {
                    int row = y * stride;
                    for (int x = 0; x < width; x++)
                    {
                        // The window is clipped at the edges and the divisor shrinks with it. For
                        // width 5 and r 2, pixel 0 averages pixels 0 to 2 over a count of 3, which
                        // avoids darkening the borders.
                        int x0 = x - r, x1 = x + r;
                        if (x0 < 0) x0 = 0;
                        if (x1 >= width) x1 = width - 1;
                        int sumB = 0, sumG = 0, sumR = 0, sumA = 0;
                        for (int k = x0; k <= x1; k++)
                        {
                            int idx = row + k * 4;
                            // Alpha is averaged like the colour channels, which keeps the
                            // premultiplied data consistent. Integer division truncates each
                            // average.
                            sumB += src[idx]; sumG += src[idx + 1]; sumR += src[idx + 2]; sumA += src[idx + 3];
                        }
                        int count = x1 - x0 + 1;
                        int o = row + x * 4;
                        dst[o] = (byte)(sumB / count);
                        dst[o + 1] = (byte)(sumG / count);
                        dst[o + 2] = (byte)(sumR / count);
                        dst[o + 3] = (byte)(sumA / count);
                    }
                }
            }

            /// <summary>
            /// Same clipped averaging as HorizontalPass, stepping by stride down each column.
            /// </summary>
            private static void VerticalPass(byte[] src, byte[] dst, int width, int height, int stride, int r)
            {
                for (int x = 0; x < width; x++)
                {
                    int col = x * 4;
                    for (int y = 0; y < height; y++)
                    {
                        int y0 = y - r, y1 = y + r;
                        if (y0 < 0) y0 = 0;
                        if (y1 >= height) y1 = height - 1;
                        int sumB = 0, sumG = 0, sumR = 0, sumA = 0;
                        for (int k = y0; k <= y1; k++)
                        {
                            int idx = k * stride + col;
                            sumB += src[idx]; sumG += src[idx + 1]; sumR += src[idx + 2]; sumA += src[idx + 3];
                        }
                        int count = y1 - y0 + 1;
                        int o = y * stride + col;
                        dst[o] = (byte)(sumB / count);
                        dst[o + 1] = (byte)(sumG / count);
                        dst[o + 2] = (byte)(sumR / count);
                        dst[o + 3] = (byte)(sumA / count);
                    }
                }
            }
        }
    }
}
