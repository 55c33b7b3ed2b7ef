using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Wpf.Ui.Controls;

namespace ELRIBEX.Views.Windows.New
{
    /// <summary>
    /// A small window hosting one page of Views/Windows/New/Page (lyrics, preview, playlist
    /// download), with a loading state, a progress bar and a blurred background image the page
    /// can set.
    /// </summary>
    public partial class BaseWindow : FluentWindow
    {
        /// <summary>Set once closing has started and was not cancelled.</summary>
        public bool IsClosing { get; private set; }

        /// <summary>Set once the window has closed.</summary>
        public bool IsClosed { get; private set; }

        public BaseWindow()
        {
            InitializeComponent();
            Closing += (_, e) => IsClosing = !e.Cancel;
            Closed += (_, _) => IsClosed = true;
        }

        /// <summary>
        /// Opens a window titled <paramref name="title"/> showing the page made for it, and returns
        /// the window.
        /// </summary>
        public static BaseWindow Open(string title, Func<BaseWindow, System.Windows.Controls.Page> createPage)
        {
            var window = new BaseWindow { Title = title };
            if (Application.Current?.MainWindow is { IsVisible: true } owner && owner != window)
                window.Owner = owner;
            window.SetPage(createPage(window));
            window.Show();
            return window;
        }

        public void SetPage(System.Windows.Controls.Page page) => contentFrame.Navigate(page);

        public System.Windows.Controls.Page? CurrentPage => contentFrame.Content as System.Windows.Controls.Page;

        public void SetLoadingTexts(string title, string text)
        {
            loadingTitle.Text = title;
            loadingText.Text = text;
            loadingText.Visibility = string.IsNullOrEmpty(text) ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>Shows or hides the loading panel over the page, fading when asked.</summary>
        public void SetLoadingState(bool loading, bool animate = false)
        {
            contentFrame.IsHitTestVisible = !loading;
            if (!animate)
            {
                loadingPanel.BeginAnimation(OpacityProperty, null);
                loadingPanel.Opacity = 1;
                loadingPanel.Visibility = loading ? Visibility.Visible : Visibility.Collapsed;
                return;
            }
            loadingPanel.Visibility = Visibility.Visible;
            var fade = new DoubleAnimation(loading ? 1 : 0, TimeSpan.FromMilliseconds(200));
            if (!loading)
                fade.Completed += (_, _) => loadingPanel.Visibility = Visibility.Collapsed;
            loadingPanel.BeginAnimation(OpacityProperty, fade);
        }

        public void SetProgressBarVisibility(bool visible)
            => progressBar.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;

        public void SetProgressRing(Visibility visibility) => progressRing.Visibility = visibility;

        /// <summary>Shows the progress of a 0..1 value (from any thread).</summary>
        public void ReportProgress(double value)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(() => ReportProgress(value));
                return;
            }
            progressBar.IsIndeterminate = false;
            progressBar.Value = Math.Clamp(value, 0, 1) * 100;
        }

        /// <summary>Lays a colour of the given opacity (0..1) over the background image.</summary>
        public void SetBackgroundOverlay(Color color, float opacity)
        {
            backgroundOverlay.Fill = new SolidColorBrush(color);
            backgroundOverlay.Opacity = Math.Clamp(opacity, 0f, 1f);
        }

        /// <summary>Sets the blurred background image, fading it in when asked.</summary>
        public void SetBackgroundImage(ImageSource? image, int blurRadius, bool animate)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(() => SetBackgroundImage(image, blurRadius, animate));
                return;
            }
            backgroundImage.Source = image;
            backgroundBlur.Radius = Math.Max(0, blurRadius);
            if (animate && image != null)
                backgroundImage.BeginAnimation(OpacityProperty, new DoubleAnimation(0, 1, TimeSpan.FromMilliseconds(300)));
        }
    }
}
