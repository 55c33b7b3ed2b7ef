/*
 * Hosts the app's pages and its shared feedback surfaces: a navigation frame driven through
 * MRANavigatorNew, a content dialog host, an overlay layer, a snack bar that hides itself on a
 * timer, and a tray icon. ShowSnackBar, the loading and background setters and ShowOverlay marshal
 * onto the UI thread through App.RunOnUIAction, so other code can call them from any thread.
 * Instance exposes the window statically, and HandleError uses it to turn failed server replies
 * into snack bar messages. Closing is intercepted once, so the app either hides to the tray as the
 * settings ask or flushes before it really closes.
 */
using ELRIBEX.Components;
using ELRIBEX.Components.Data;
using ELRIBEX.Components.Enums;
using ELRIBEX.Components.MRA_Backend;
using ELRIBEX.Components.Message;
using ELRIBEX.Components.Scripts;
using ELRIBEX.New;
using ELRIBEX.Views.Overlay;
using HugeIconsWPF;
using Lepo.i18n;
using System.ComponentModel;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shell;
using System.Windows.Threading;
using Wpf.Ui;
using Wpf.Ui.Controls;
using Wpf.Ui.TaskBar;

namespace ELRIBEX
{
    /// <summary>
    /// The shell: a frame for the pages, the navigator, the overlay and dialog hosts, the snack
    /// bar and the tray icon.
    /// </summary>
    public partial class MainWindowNew : FluentWindow, IOverlayDisplay
    {
        /// <summary>
        /// Set at construction; HandleError answers false while it is null.
        /// </summary>
        public static MainWindowNew? Instance { get; private set; }

        public IMRANavigator Navigate { get; }

        private readonly ContentDialogService dialogService = new();
        /// <summary>
        /// Completes the first time the window becomes visible; WaitForWindowVisibleTask hands it
        /// out.
        /// </summary>
        private readonly TaskCompletionSource windowVisible = new();
        private readonly DispatcherTimer snackBarTimer = new();
        /// <summary>
        /// True while the window is hidden to the tray.
        /// </summary>
        private bool isTray;

        public MainWindowNew()
        {
            // Set before InitializeComponent, so Instance already names this window while the XAML
            // loads.
            Instance = this;
            InitializeComponent();
            dialogService.SetDialogHost(DialogHost);
            Navigate = new MRANavigatorNew(RootNav);
            snackBarTimer.Tick += (s, e) => { snackBarTimer.Stop(); SnackBar.Visibility = Visibility.Collapsed; };
            IsVisibleChanged += (s, e) => { if (IsVisible) windowVisible.TrySetResult(); };
            Loaded += (s, e) => App.OnMainWindowLoaded(this);
            this.ApplyBackground();
        }

        /// <summary>
        /// One entry of RunAllMessages' result: Showed turns true once the dialog was answered, and
        /// Result is left, right, or null when no button callback ran.
        /// </summary>
        public class MessageResult
        {
            public string Id { get; set; }
            public bool Showed { get; set; }
            public string Result { get; set; }
        }

        public void NavigateBack()
        {
            if (RootNav.CanGoBack)
                RootNav.GoBack();
        }

        private void BackButton_Click(object sender, RoutedEventArgs e) => NavigateBack();
        private void HomeButton_Click(object sender, RoutedEventArgs e) => Navigate.MainMenu();
        private void LibraryButton_Click(object sender, RoutedEventArgs e) => Navigate.Playlist();
        private void SettingsButton_Click(object sender, RoutedEventArgs e) => Navigate.Settings();
        private void DownloadsButton_Click(object sender, RoutedEventArgs e) => DownloadsPopup.IsOpen = true;

        private void SearchBox_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Blank or whitespace text does not navigate on Enter.
            if (e.Key == System.Windows.Input.Key.Enter && !string.IsNullOrWhiteSpace(SearchBox.Text))
                Navigate.SearchPanel(SearchBox.Text);
        }

        /// <summary>
        /// Each call replaces the shown message and restarts the timer, so the newest message gets
        /// its full timeout.
        /// </summary>
        public void ShowSnackBar(string message, string title, HugeIconSymbol icon = default, int timeoutMs = 4000, ControlAppearance icontype = ControlAppearance.Secondary)
        {
            App.RunOnUIAction(() =>
            {
                SnackBarTitle.Text = title;
                SnackBarMessage.Text = message;
                // The default icon value means no icon; Danger is red, Info is blue, and any other
                // appearance takes the theme's secondary text colour.
                SnackBarIcon.Content = icon == default ? null : new HugeIcon(icon, 20)
                {
                    Foreground = icontype switch
                    {
                        ControlAppearance.Danger => Brushes.IndianRed,
                        ControlAppearance.Info => Brushes.SteelBlue,
                        _ => (Brush)FindResource("TextFillColorSecondaryBrush")
                    }
                };
                SnackBar.Visibility = Visibility.Visible;
                snackBarTimer.Stop();
                // Timeouts are floored at one second: 300 gives 1000 ms, while 5000 stays 5000.
                snackBarTimer.Interval = TimeSpan.FromMilliseconds(Math.Max(1000, timeoutMs));
                snackBarTimer.Start();
            });
        }

        public void ShowCheckInternetConnection()
        {
            ShowSnackBar(Translator.String("general.checkInternet.message"), Translator.String("general.checkInternet.title"), HugeIconSymbol.WifiDisconnected01Icon, 5000, ControlAppearance.Danger);
        }

        /// <summary>
        /// Shows what the user can do about a failed MRA-server reply. True when the error was dealt with here
        /// (no connection, sign-in needed, supporters only, too many requests): the caller then stops; false leaves
        /// it to the caller (e.g. Not_Found).
        /// </summary>
        public static Task<bool> HandleError<T>(MRAAPIResponse<T> response)
        {
            // A null reply, a successful reply or no window leaves handling to the caller.
            if (response == null || response.IsSuccess || Instance == null)
                return Task.FromResult(false);
            var code = response.GetErrorCode();
            switch (code)
            {
                case MRAErrorCodes.Internet_Error:
                    Instance.ShowCheckInternetConnection();
                    return Task.FromResult(true);
                case MRAErrorCodes.Unauthorized:
                case MRAErrorCodes.Not_Supporter:
                case MRAErrorCodes.Rate_Limited:
                    // The text key comes from the code's name: Rate_Limited gives
                    // mra.error.ratelimited and Not_Supporter gives mra.error.notsupporter.
                    Instance.ShowSnackBar(Translator.String("mra.error." + code.ToString().Replace("_", "").ToLowerInvariant()),
                        Translator.String("general.error"), HugeIconSymbol.AlertCircleIcon, 5000, ControlAppearance.Danger);
                    return Task.FromResult(true);
                default:
                    return Task.FromResult(false);
            }
        }

        public void ShowLoading() => App.RunOnUIAction(() => LoadingHost.Visibility = Visibility.Visible);
        public void HideLoading() => App.RunOnUIAction(() => LoadingHost.Visibility = Visibility.Collapsed);

        public void SetBGImage(ImageSource? img = null)
        {
            // With dynamic backgrounds off, the image is cleared whatever is passed.
            App.RunOnUIAction(() => BackgroundImage.Source = Settings.Instance.EnableDynamicBackgrounds ? img : null);
        }

        public void SetBackgroundOverlay(UIElement overlay)
        {
            App.RunOnUIAction(() => BackgroundOverlayHost.Content = overlay);
        }

        public void TitleBarColor(Brush foreground, Brush background)
        {
            App.RunOnUIAction(() =>
            {
                TitleBar.Background = background;
                TextElement.SetForeground(TitleBar, foreground);
            });
        }

        public void SetTaskbarState(TaskBarProgressState state)
        {
            App.RunOnUIAction(() =>
            {
                // Made on first use, as the window may not have one yet.
                TaskbarItemInfo ??= new TaskbarItemInfo();
                // Maps by name, so each TaskBarProgressState name must also be a
                // TaskbarItemProgressState name or Enum.Parse throws.
                TaskbarItemInfo.ProgressState = Enum.Parse<TaskbarItemProgressState>(state.ToString());
            });
        }

        public IContentDialogService GetDialog() => dialogService;

        public Task WaitForWindowVisibleTask() => windowVisible.Task;

        public IOverlay ShowOverlay(IOverlay overlay)
        {
            App.RunOnUIAction(() =>
            {
                OverlayContent.Content = overlay.Content;
                OverlayHost.Visibility = Visibility.Visible;
            });
            // When the overlay finishes, the host is cleared only if it still shows this overlay's
            // content, so an older overlay finishing cannot hide a newer one.
            overlay.OnOverlayProcessFinished += () => App.RunOnUIAction(() =>
            {
                if (OverlayContent.Content == overlay.Content)
                {
                    OverlayContent.Content = null;
                    OverlayHost.Visibility = Visibility.Collapsed;
                }
            });
            return overlay;
        }

        protected override void OnMouseLeftButtonDown(System.Windows.Input.MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            // A click on the dimmed area outside a cancellable overlay closes it.
            if (e.OriginalSource == OverlayHost && OverlayContent.Content != null)
                (OverlayContent.Content as IOverlay)?.RequestClose();
        }

        /// <summary>
        /// Shows each message as a content dialog in turn; a message counts as shown once its
        /// dialog was answered, and the result names the button pressed.
        /// </summary>
        public async Task<IDictionary<string, MessageResult>> RunAllMessages(List<Message> messages)
        {
            Dictionary<string, MessageResult> results = [];
            // Messages run one at a time, with each dialog awaited before the next shows; a
            // repeated id replaces the earlier entry.
            foreach (var message in messages)
            {
                var result = new MessageResult { Id = message.id };
                // Each button callback records which side was pressed and returns that button's
                // Click result, or true when the button is absent.
                await Components.Dialog.ContentDialog.ShowAsync(DialogParameters.Create(
                    message.GetContent(),
                    message.leftButton?.GetText(),
                    () => { result.Result = "left"; return message.leftButton?.Click() ?? true; },
                    message.rightButton?.GetText(),
                    () => { result.Result = "right"; return message.rightButton?.Click() ?? true; },
                    null,
                    message.leftPrimary));
                result.Showed = true;
                results[message.id] = result;
            }
            return results;
        }

        #region Tray

        public bool IsTray() => isTray;

        public void WindowVisibility(bool visible)
        {
            // The tray icon is visible exactly while the window is hidden.
            isTray = !visible;
            notifyIcon.Visibility = visible ? Visibility.Collapsed : Visibility.Visible;
            if (visible)
            {
                Show();
                BringToFrontView();
            }
            else
            {
                Hide();
            }
            TaskbarNotification.UpdateTaskbarNotification(true, true);
        }

        public void BringToFront() => WindowVisibility(true);

        public void BringToFrontView()
        {
            if (WindowState == WindowState.Minimized)
                WindowState = WindowState.Normal;
            Activate();
            // Setting Topmost on and then off raises the window above others without leaving it
            // pinned on top.
            Topmost = true;
            Topmost = false;
            Focus();
        }

        private void NotifyIcon_TrayMouseDoubleClick(object sender, RoutedEventArgs e) => WindowVisibility(true);

        /// <summary>
        /// Set once the exit flush has finished; the Close that follows then passes through
        /// OnClosing.
        /// </summary>
        private bool flushed;

        protected override async void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            if (flushed)
                return;
            // Every close before the flush is cancelled, then either turned into hiding to the
            // tray or replayed after App.ExitFlushAsync completes.
            e.Cancel = true;
            // The close action chosen in the settings: minimise to the tray, or close the app.
            if (Settings.Instance.Close_IgnoreQuestion && Settings.Instance.Close_IgnoreAction == CloseConfirmationType.Minimize)
            {
                WindowVisibility(false);
                return;
            }
            // Hidden first, so the window disappears while the flush is awaited.
            Hide();
            await App.ExitFlushAsync();
            flushed = true;
            Close();
        }

        protected override void OnClosed(EventArgs e)
        {
            // The tray icon is disposed, and closing this window then shuts the whole application
            // down.
            notifyIcon.Dispose();
            base.OnClosed(e);
            System.Windows.Application.Current.Shutdown();
        }

        #endregion
    }
}
