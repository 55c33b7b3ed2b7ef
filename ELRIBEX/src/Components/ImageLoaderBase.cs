using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using JadShazamAPI.Components.New;
using GarmeTo;
using ELRIBEX.Components.Helpers;
using ELRIBEX.Components.Scripts;


namespace ELRIBEX.Components {
    /// <summary>
    /// Loads an image lazily when Image is first read. Subclasses implement LoadImage and report
    /// results only through PublishPreview, PublishFinal and PublishDefault.
    /// </summary>
    public abstract class ImageLoaderBase {
        private ImageSource? _image;
        private bool _isShowingDefault;

        public ImageSource? Image {
            get {
                // Never load during design-time.
                if (DesignerProperties.GetIsInDesignMode(new DependencyObject()))
                    return null;

                // Reading Image starts a load as a side effect. Load returns at once while a load
                // is running or after a final non-default image is set.
                Load();
                return _image;
            }
        }


        public event Action<NewMusic, ImageSource?>? OnImageLoaded;
        public event Action<NewMusic, ImageSource?>? OnFinalImageLoadedEvent;


        public bool IsLoadingImage { get; private set; } = false;

        public bool IsImageLoaded { get; private set; } = false;


        /// <summary>
        /// رویدادی که وقتی عکس لود شد اجرا می‌شود (بدون کش خودکار)
        /// </summary>
        /// <param name="action">متدی که بعد از لود عکس اجرا می‌شود</param>
        public virtual void OnLoadImage(Action<NewMusic, ImageSource?> action) {
            // A late subscriber is called immediately with the current image and also stays
            // subscribed.
            if (IsImageLoaded) action.Invoke(GetMusic(), Image);
            OnImageLoaded += action;
            EnsureLoading();
        }

        /// <summary>
        /// رویدادی که وقتی لود نهایی عکس انجام شد اجرا می‌شود
        /// </summary>
        /// <param name="action">متدی که بعد از لود عکس نهایی اجرا می‌شود</param>
        public virtual void OnFinalImageLoaded(Action<NewMusic, ImageSource?> action) {
            if (IsImageLoaded) action.Invoke(GetMusic(), Image);
            // Removing the action first means registering the same delegate twice still invokes it
            // only once.
            OnFinalImageLoadedEvent -= action;
            OnFinalImageLoadedEvent += action;
            EnsureLoading();
        }

        public void InvokeImage() {
            ApplyImage(GetMusic(), _image, false,false);
        }


        public void Load() {
            if (IsLoadingImage) return;
            // A final default image does not count as done, so a later Load tries again.
            if (IsImageLoaded && !_isShowingDefault) return;
            IsLoadingImage = true;
            IsImageLoaded = false;

            LoadImage();
        }

        public abstract void LoadImage();

        internal virtual void Reset() {
            IsLoadingImage = false;
            IsImageLoaded = false;
            // The flags are cleared before ApplyImage, because its IsImageLoaded guard would
            // otherwise skip clearing the image.
            ApplyImage(null, null, false);
        }

        protected virtual NewMusic? GetMusic() => null;


        public virtual ImageSource? GetDefaultImage() {
            return DefaultImages.ImageNotFound;
        }

        /// <summary>Loads and assigns the default / thumbnail preview image.</summary>
        protected void PublishPreview(ImageSource? image) {
            ApplyImage(GetMusic(), image, false);
        }
        /// <summary>Loads and assigns the final image.</summary>
        protected void PublishFinal(ImageSource? image) {
            ApplyImage(GetMusic(), image, true);
        }
        protected void PublishDefault(bool final) {
            ApplyImage(GetMusic(), null, final,true);
        }
        /// <summary>
        /// Applies Image, update state and invokes events with run of UIThread
        /// </summary>
        private void ApplyImage(NewMusic? music, ImageSource? image, bool final, bool isDefault = false) {
            // Once a final image is applied, later publishes are ignored. The check is repeated on
            // the dispatcher because another queued apply may have become final in between.
            if (IsImageLoaded) return;

            // Handlers run on the UI thread at Render priority, so Application.Current must exist.
            Application.Current.Dispatcher.BeginInvoke(new Action(() => {
                if (IsImageLoaded) return;

                _image = image;

                OnImageLoaded?.Invoke(music, image);
                // Only a final publish ends loading. During previews IsLoadingImage stays true, so
                // EnsureLoading does not start a second load.
                if (final) {
                    OnFinalImageLoadedEvent?.Invoke(music, image);
                    IsImageLoaded = true;
                    IsLoadingImage = false;
                }
                if (isDefault) {
                    _isShowingDefault = true;
                }
                else {
                    _isShowingDefault = false;
                }
            }), System.Windows.Threading.DispatcherPriority.Render);
        }
        /// <summary>Starts loading if it isn't already in progress.</summary>
        private void EnsureLoading() {
            if (!IsLoadingImage) Load();
        }


        internal void RemoveOnLoadImage(Action<NewMusic, ImageSource?> action) {
            OnImageLoaded -= action;
        }

        internal void RemoveOnFinalImageLoaded(Action<NewMusic, ImageSource?> action) {
            OnFinalImageLoadedEvent -= action;
        }
    }
}
