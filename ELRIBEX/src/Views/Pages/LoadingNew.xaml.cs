/*
 * Drives the page shown while a song is being identified. The constructor subscribes to the static
 * ListenerNew progress and end events. Progress events update the device label, the dotted status
 * text and the volume meter. The end event either opens the music details, restarts listening in
 * "search until" mode, switches the page to its Error visual state, or returns to the main menu.
 * Initilize sets up the Normal state and starts the meter before use. Clear stops the text timer
 * and stops and disposes the shared VolumeViewModel, and it runs on navigating away and in the
 * finalizer.
 */
using HugeIconsWPF;
using JadShazamAPI;
using JadShazamAPI.Components.Enums;
using static JadShazamAPI.MusicFinderNew;
using GarmeTo;
using Lepo.i18n;
using ELRIBEX.Components;
using ELRIBEX.Components.Data;
using ELRIBEX.Components.Dialog;
using ELRIBEX.Components.Enums;
using ELRIBEX.Components.Interfaces;
using ELRIBEX.Components.UI;
using ELRIBEX.New;
using ELRIBEX.Views.Pages.MusicListPage;
using ELRIBEX.Views.Windows;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Controls;
using ELRIBEX.Components.Visuals.CustomAnimatedListening;
using MessageBox = ELRIBEX.Components.Dialog.MessageBox;

namespace ELRIBEX.Views.Pages
{
    public partial class LoadingNew : Page, INotifyPropertyChanged, INavigationAware, ILoadingPage
    {
        #region Event Handling

        /// <summary>
        /// Raised by NotifyPropertyChanged so bindings re-read VolumeViewModel after Initilize
        /// starts it.
        /// </summary>
        public event PropertyChangedEventHandler? PropertyChanged;

        protected void NotifyPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        #region Prop

        /// <summary>
        /// Returns the shared singleton on every read, so Start, Stop and Dispose here act on the
        /// same instance any other reader of VolumeViewModel.Instance sees.
        /// </summary>
        public VolumeViewModel VolumeViewModel => VolumeViewModel.Instance;

        /// <summary>
        /// Created by StartTextAnimation; cycles label1 through currentAnimation every 500 ms.
        /// </summary>
        private DispatcherTimer? TextAnimation;
        private DispatcherTimer? VolumeAnimation;

        private const float VolumeLerpDuration = 0.2f;

        /// <summary>
        /// Frames the text timer shows in turn; it starts empty, so ticks do nothing until
        /// InitLoadingText fills it.
        /// </summary>
        private string[] currentAnimation = [];
        /// <summary>
        /// Last base text passed to InitLoadingText; comparing against it avoids rebuilding the
        /// frames and restarting the timer for the same text.
        /// </summary>
        private string currentText = string.Empty;

        /// <summary>
        /// Index of the next frame to show; wrapped by modulo after each tick.
        /// </summary>
        private int turn;

        #endregion

        #region Methods
        public LoadingNew()
        {
            InitializeComponent();

            // The handlers stay on the static listener for the page's lifetime and are removed
            // only in the finalizer.
            ListenerNew.RegisterShazamEvent(ShazamEvent);
            ListenerNew.OnListeningEnd += ListenerNew_OnListeningEnd;
        }

        ~LoadingNew()
        {
            Clear();

            ListenerNew.UnregisterShazamEvent(ShazamEvent);
            ListenerNew.OnListeningEnd -= ListenerNew_OnListeningEnd;
        }

        /// <summary>
        /// Unlisted states fall into default and are ignored.
        /// </summary>
        private void ListenerNew_OnListeningEnd(object? sender, ListenerNew.MusicSearchResultEventArgs e)
        {
            switch (e.state)
            {
                case ListenerNew.MusicSearchResultEventArgs.State.Success:
                    HandleSuccess(e);
                    break;
                case ListenerNew.MusicSearchResultEventArgs.State.Error:
                    HandleError(e);
                    break;
                case ListenerNew.MusicSearchResultEventArgs.State.Cancelled:
                    Debugg.WriteLine("Search Cancelled");
                    // Cancellation shows no error UI and goes straight back to the main menu.
                    MainWindow.Instance.Navigate.MainMenu();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Handling for successful music identification
        /// </summary>
        /// <param name="e"></param>
        private void HandleSuccess(ListenerNew.MusicSearchResultEventArgs e)
        {
            // The meter is stopped first because listening has ended either way.
            VolumeViewModel.Stop();

            // check if the "search until" is configured to cancel manually
            if (Settings.Instance.SearchUntil == SearchUntilType.CancelManually)
            {
                // In CancelManually mode a found song does not end the session: both snack bars
                // announce it, then Listen starts again with the same device type.
                string textDefault = Translator.String("searchUntil.found.text");

                try
                {
                    // If the translated text has malformed placeholders, Format throws and the
                    // catch keeps the unformatted text; a null FullName formats as empty.
                    textDefault = string.Format(textDefault, e.Music?.FullName);
                }
                catch { }

                string title = Translator.String("searchUntil.found.title");
                // show notify
                TrayPageNew.Instance?.ShowSnackBar(textDefault, title, HugeIconSymbol.VolumeMute01Icon, 4000, Wpf.Ui.Controls.ControlAppearance.Info);
                // Snack bars last 4000 ms; the tray one shows only when a tray page exists.
                MainWindow.Instance.ShowSnackBar(textDefault, title, HugeIconSymbol.VolumeMute01Icon, 4000, Wpf.Ui.Controls.ControlAppearance.Info);
                ListenerNew.Listen(ListenerNew.GetLastSearchedDeviceType());
                return;
            }

            // go to music details
            App.Navigate.MusicDetails(e.Music!, new MusicListPage.MusicListPageParent(MRANavigatorNew.HistoryPage));

            // Without a tray page the main window is brought forward so the details page is seen.
            if (TrayPageNew.Instance == null)
                MainWindow.Instance.BringToFrontView();

            // add music to history
            if (e.Music != null)
                MRA.IdentifiedMusic(e.Music);
        }

        /// <summary>
        /// Handling for music identification error
        /// </summary>
        /// <param name="e"></param>
        private void HandleError(ListenerNew.MusicSearchResultEventArgs e)
        {
            // Every error stops the meter and records a failed identification before branching.
            VolumeViewModel.Stop();
            MRA.IdentifyMusicFailed();

            // when failed to find the song
            if (e.error.IsFailedToFindTheSong)
            {
                // Invoke marshals to the UI thread, since the end event may come from another
                // thread; a not-found result stays on this page in the Error state so Retry can be
                // used.
                Dispatcher.Invoke(() =>
                {
                    errorTitleLabel.Text = Translator.String("finder.failed.title");
                    errorLabel.Text = Translator.String("finder.failed");

                    VisualStateManager.GoToElementState(grid, "Error", true);
                });
            }
            else
            {
                string txt_sorry = Translator.String("general.sorry") + "!";
                string txt_errorMessage = e.error.errorMessage;

                // do not interrupt "search until" process if found error
                if (!e.error.IsDeviceNotFoundError && !e.error.IsInternetError && Settings.Instance.SearchUntil != default)
                {
                    // When a "search until" mode is set, errors other than missing device or no
                    // internet are only shown as snack bars and listening restarts; those two
                    // error kinds fall through and end the session.
                    MainWindow.Instance.ShowSnackBar(
                        txt_errorMessage,
                        txt_sorry,
                        HugeIconSymbol.FlashIcon,
                        4000,
                        Wpf.Ui.Controls.ControlAppearance.Danger);

                    if (TrayPageNew.Instance is not null)
                        TrayPageNew.Instance.ShowSnackBar(
                            txt_errorMessage,
                            txt_sorry,
                            HugeIconSymbol.FlashIcon,
                            4000,
                            Wpf.Ui.Controls.ControlAppearance.Danger);

                    ListenerNew.Listen(ListenerNew.GetLastSearchedDeviceType());
                    return;
                }

                // The label picks a fixed text for a missing device, a translated hint for
                // internet errors, else the error message or an English fallback.
                Dispatcher.Invoke(() =>
                {
                    errorTitleLabel.Text = Translator.String("general.error");
                    errorLabel.Text = e.error.IsDeviceNotFoundError ? "Capture Device Not Found!" : e.error.IsInternetError ? Translator.String("message.checkInternetConnection") : e.error?.errorMessage ?? "An unknown error occurred.";

                    VisualStateManager.GoToElementState(grid, "Error", true);
                });
                // After setting the Error state the app still returns to the main menu, so the
                // error is also surfaced there by snack bar, internet prompt or dialog.
                MainWindow.Instance.Navigate.MainMenu();

                if (e.error.IsDeviceNotFoundError)
                    MainWindow.Instance.ShowSnackBar(
                        JadShazamAPI.Strings.DeviceNotFoundError,
                        Translator.String("general.error"), icontype: Wpf.Ui.Controls.ControlAppearance.Danger);
                else if (e.error.IsInternetError)
                {
                    MainWindow.Instance.ShowCheckInternetConnection();
                }
                else
                {
                    string message = string.IsNullOrEmpty(e.error.errorMessage) ? Translator.String("general.unknownerror") : e.error.errorMessage;
                    // The dialog task is not awaited, so the handler returns while it is open.
                    MessageBox.ShowOkAsync(message, Translator.String("general.error"));
                }
            }
        }


        /// <summary>
        /// Resets the page to Normal and listens again on the last device type.
        /// </summary>
        private void RetryClick(object sender, RoutedEventArgs e)
        {
            VolumeViewModel.Start();
            VisualStateManager.GoToElementState(grid, "Normal", true);
            ListenerNew.Listen(ListenerNew.GetLastSearchedDeviceType());
        }

        private void MainMenuClick(object sender, RoutedEventArgs e)
        {
            VolumeViewModel.Stop();
            MainWindow.Instance.Navigate.MainMenu();
        }

        /// <summary>
        /// Navigation is left to ListenerNew_OnListeningEnd, which goes to the main menu if the
        /// listener reports Cancelled.
        /// </summary>
        private void CancelClick(object sender, RoutedEventArgs e)
        {
            VolumeViewModel.Stop();
            ListenerNew.Cancel();
        }

        /// <summary>
        /// Replaces any running timer so only one ticks. DispatcherTimer binds to the calling
        /// thread's dispatcher, so this must run on the UI thread. With frames "A.", "A..", "A...",
        /// turn goes 0→1→2→0, showing each frame once per 1.5 s cycle.
        /// </summary>
        public void StartTextAnimation()
        {
            TextAnimation?.Stop();
            TextAnimation = null;

            TextAnimation = new DispatcherTimer();
            TextAnimation.Interval = TimeSpan.FromMilliseconds(500);
            TextAnimation.Tick += (o, e) =>
            {
                // Guards against an empty array, where the modulo would divide by zero.
                if (currentAnimation == null || currentAnimation.Length == 0)
                    return;

                label1.Text = currentAnimation[turn++];
                turn %= currentAnimation.Length;
            };
            TextAnimation.Start();
        }

        public void StartVolumeAnimation()
        {
            // Re-enters itself on the UI thread when called from a listener event.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(StartVolumeAnimation);
                return;
            }

            VolumeViewModel.Start();
        }

        /// <summary>
        /// Routes by the event's runtime type; other event types are ignored.
        /// </summary>
        private void ShazamEvent(ShazamProgressEvent e)
        {
            // check device name changed
            if (e is DeviceNameChangedEvent deviceNameChangedEvent)
                SetDeviceName(deviceNameChangedEvent.DeviceName);
            else if (e is StateChangeEvent stateChangeEvent)
                SetNewState(stateChangeEvent.ShazamState);
            else if (e is DeviceIdChangedEvent)
                StartVolumeAnimation();
        }

        public void SetDeviceName(string name)
        {
            // Invoke blocks the caller until the label is set.
            Dispatcher.Invoke(() =>
            {
                deviceNameLabel.Text = name;
            });
        }

        /// <summary>
        /// For "Listening" the frames become "Listening.", "Listening..", "Listening..."; an
        /// unchanged text keeps the current frame position.
        /// </summary>
        public void InitLoadingText(string text)
        {
            if (currentText == text)
                return;

            currentText = text;
            currentAnimation = [
                text + ".", text + "..", text + "..."
            ];
            turn = 0;
            StartTextAnimation();
        }

        public static string GetListeningText(DeviceType deviceType)
        {
            // Unknown device types map to an empty key, which yields the untranslated "Listening".
            string key = deviceType switch
            {
                DeviceType.File => "file",
                DeviceType.Microphone => "microphone",
                DeviceType.Desktop => "desktop",
                _ => "",
            };

            string message = !string.IsNullOrEmpty(key)
                ? Translator.String("listening." + key)
                : "Listening";

            return message;
        }

        private void SetNewState(ShazamState shazamState)
        {
            // The new state value is not used; any state change only refreshes the text for the
            // last searched device type. Invoke keeps the timer on the UI thread.
            string message = GetListeningText(ListenerNew.GetLastSearchedDeviceType());
            Dispatcher.Invoke(() =>
            {
                InitLoadingText(message);
            });
        }

        /// <summary>
        /// Can run more than once, because the timers are null-checked before stopping.
        /// </summary>
        public void Clear()
        {
            TextAnimation?.Stop();
            TextAnimation = null;
            VolumeAnimation?.Stop();
            VolumeAnimation = null;
            VolumeViewModel.Stop();
            VolumeViewModel.Dispose();
        }

        internal void Initilize(string loadingText, bool enableProgressBar, bool useMinimalSize = false)
        {
            // Jumps to Normal without transitions so a previous Error state does not animate away.
            VisualStateManager.GoToElementState(grid, "Normal", false);
            progressBar.Visibility = enableProgressBar ? Visibility.Visible : Visibility.Collapsed;
            deviceNameLabel.Visibility = Visibility.Visible;
            InitLoadingText(loadingText);
            // The compact sizes have no reverse path, so once applied they stay for later
            // Initilize calls.
            if (useMinimalSize)
                ApplyMinimalSize();
            VolumeViewModel.Start();
            // Tells bindings to pick up the started meter.
            NotifyPropertyChanged(nameof(VolumeViewModel));
        }

        private void ApplyMinimalSize()
        {
            listeningComponent.Margin = new Thickness(0, 0, 0, 10);
            label1.Margin = new Thickness(0, 0, 0, 10);
            cancelButton.Height = 34;
            cancelButton.Width = 220;
            
            deviceNameLabel.Margin = new Thickness(0, 6, 0, 10);
            deviceNameLabel.FontSize = 11;
            
            errorIcon.FontSize = 40;
            errorIcon.Margin = new Thickness(0, 0, 0, 10);
            errorTitleLabel.FontSize = 16;
            errorTitleLabel.Margin = new Thickness(0, 0, 0, 6);
            errorLabel.Margin = new Thickness(0, 0, 0, 14);
            retryButton.Height = 34;
            retryButton.Width = 220;
            mainMenuButton.Height = 34;
            mainMenuButton.Width = 220;
            mainMenuButton.Margin = new Thickness(0, 6, 0, 0);
        }

        /// <summary>
        /// Nothing is done here; setup happens in Initilize.
        /// </summary>
        public void OnNavigatedTo()
        {

        }

        /// <summary>
        /// Leaving the page stops the text animation and the meter.
        /// </summary>
        public void OnNavigatedFrom()
        {
            Clear();
        }

        /// <summary>
        /// The explicit interface member forwards to the public Clear.
        /// </summary>
        void ILoadingPage.Clear()
        {
            Clear();
        }
        #endregion
    }
}
