/*
 * Keeps one small window near the tray in step with ListenerNew. The constructor subscribes to the
 * listener's start and end events, and the Closed handler unsubscribes them and clears Instance,
 * so a closed window gets no further updates. Both handlers and ShowSnackBar go through
 * Dispatcher.Invoke, so they work whichever thread calls them. A snack bar shown by ShowSnackBar
 * is hidden again by a one-shot timer.
 */
using ELRIBEX.New;
using HugeIconsWPF;
using Lepo.i18n;
using System.Windows;
using System.Windows.Threading;
using Wpf.Ui.Controls;

namespace ELRIBEX.Views.Windows
{
    /// <summary>
    /// The small window by the tray used while the main window is hidden: it follows the listener
    /// (listening text, found song or error, cancel) and shows snack bars. One at a time.
    /// </summary>
    public partial class TrayPageNew : Window
    {
        public static TrayPageNew? Instance { get; private set; }

        private readonly DispatcherTimer snackBarTimer = new();

        /// <summary>Shows the tray window, creating it when none is open. Call on the UI thread.</summary>
        public static void ShowInstance()
        {
            // A closed WPF window cannot be shown again, which is why the Closed handler sets
            // Instance back to null: the next call then builds a fresh window, while an open one
            // is only shown and activated.
            Instance ??= new TrayPageNew();
            Instance.Show();
            Instance.Activate();
        }

        public TrayPageNew()
        {
            InitializeComponent();
            statusText.Text = Translator.String("toolbox.listening");
            // The timer is one-shot: each tick stops it and hides the snack bar.
            snackBarTimer.Tick += (s, e) => { snackBarTimer.Stop(); snackBar.Visibility = Visibility.Collapsed; };
            ListenerNew.OnStartListening += OnStartListening;
            ListenerNew.OnListeningEnd += OnListeningEnd;
            Loaded += (s, e) =>
            {
                // Bottom right of the work area, above the tray.
                Rect area = SystemParameters.WorkArea;
                // This runs in Loaded because ActualWidth and ActualHeight are zero before the
                // first layout. For example, a 1920x1040 work area and a 300x120 window give Left
                // 1608 and Top 908.
                Left = area.Right - ActualWidth - 12;
                Top = area.Bottom - ActualHeight - 12;
            };
            Closed += (s, e) =>
            {
                // ListenerNew's events are static, so without this the closed window would stay
                // referenced and keep receiving listener updates.
                ListenerNew.OnStartListening -= OnStartListening;
                ListenerNew.OnListeningEnd -= OnListeningEnd;
                // This only clears Instance if it still refers to this window, not a newer one.
                if (Instance == this)
                    Instance = null;
            };
        }

        private void OnStartListening(object? sender, ListenerNew.MusicSearchEventArgs e) => Dispatcher.Invoke(() =>
        {
            statusText.Text = e.GetListeningText() + "...";
            detailText.Text = string.Empty;
            openButton.Visibility = Visibility.Collapsed;
            cancelButton.Visibility = Visibility.Visible;
        });

        private void OnListeningEnd(object? sender, ListenerNew.MusicSearchResultEventArgs e) => Dispatcher.Invoke(() =>
        {
            cancelButton.Visibility = Visibility.Collapsed;
            // Success shows the title, the artist and the open button. Error prefers the not-found
            // text, then the internet message, and otherwise shows the raw error message. Any
            // other state closes the window.
            switch (e.state)
            {
                case ListenerNew.MusicSearchResultEventArgs.State.Success:
                    statusText.Text = e.Music?.Title ?? string.Empty;
                    detailText.Text = e.Music?.ArtistText ?? string.Empty;
                    openButton.Visibility = Visibility.Visible;
                    break;
                case ListenerNew.MusicSearchResultEventArgs.State.Error:
                    statusText.Text = e.error.IsFailedToFindTheSong ? Translator.String("finder.failed.title") : Translator.String("general.error");
                    detailText.Text = e.error.IsFailedToFindTheSong ? Translator.String("finder.failed")
                        : e.error.IsInternetError ? Translator.String("message.checkInternetConnection") : e.error.errorMessage;
                    break;
                default:
                    Close();
                    break;
            }
        });

        public void ShowSnackBar(string message, string title, HugeIconSymbol icon = default, int timeoutMs = 4000, ControlAppearance icontype = ControlAppearance.Secondary)
        {
            Dispatcher.Invoke(() =>
            {
                snackBarTitle.Text = title;
                snackBarMessage.Text = message;
                snackBar.Visibility = Visibility.Visible;
                snackBarTimer.Stop();
                // Stopping and restarting gives a newly shown snack bar its full time even while
                // an older one is still up. Math.Max sets a floor, so a timeoutMs of 0 or -5 still
                // shows it for 1000 ms.
                snackBarTimer.Interval = TimeSpan.FromMilliseconds(Math.Max(1000, timeoutMs));
                snackBarTimer.Start();
            });
        }

        /// <summary>The found song's details page is already open in the main window; bring it forward.</summary>
        private void OpenClick(object sender, RoutedEventArgs e)
        {
            MainWindow.Instance.BringToFront();
            Close();
        }

        private void CancelClick(object sender, RoutedEventArgs e) => ListenerNew.Cancel();

        private void CloseClick(object sender, RoutedEventArgs e) => Close();
    }
}
