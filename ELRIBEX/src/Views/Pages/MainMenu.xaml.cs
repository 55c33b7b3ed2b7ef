using HugeIconsWPF;
using JadShazamAPI.Components.Enums;
using Lepo.i18n;
using ELRIBEX.Components;
using ELRIBEX.Components.Data;
using ELRIBEX.Components.Dialog;
using ELRIBEX.Components.Inbox;
using ELRIBEX.Components.Interfaces;
using ELRIBEX.Components.Scripts;
using ELRIBEX.New;
using ELRIBEX.Views.CustomControls;
using ELRIBEX.Views.CustomControls.SupporterControls;
using ELRIBEX.Views.Overlay;
using ELRIBEX.Views.Pages.New_2026.Settings;
using ELRIBEX.Views.Windows;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Wpf.Ui.Controls;
using ContentDialog = ELRIBEX.Components.Dialog.ContentDialog;
using Path = System.IO.Path;
using TextBlock = System.Windows.Controls.TextBlock;

namespace ELRIBEX.Views.Pages
{
    public partial class MainMenu : Page, ELRIBEX.Components.Interfaces.INavigationAware, IIsSamePage
    {
        /// <summary>
        /// Backing field for the single page; it is assigned only inside the Instance getter.
        /// </summary>
        private static MainMenu _instance;
        public static MainMenu Instance
        {
            get
            {
                if (_instance is not null)
                    return _instance;

                // The page is built through the application dispatcher because WPF elements must
                // be created on the UI thread. The assignment inside the lambda both stores the
                // new page and returns it.
                return Application.Current
                    .Dispatcher
                    .Invoke(() => _instance = new MainMenu());
            }
        }
        /// <summary>
        /// Waiter created by GetInstance and completed by the constructor. It is never cleared
        /// afterwards.
        /// </summary>
        private static TaskCompletionSource<MainMenu> WaitForInstanceSource;

        public void OnNavigatedFrom() { }

        public MainMenu()
        {
            InitializeComponent();

            // The badge starts hidden at zero until the panel reports an unread count.
            InboxBadge.Value = 0.ToString();
            InboxBadge.Visibility = Visibility.Collapsed;

            // The badge shows the count only when it is above zero. For example, 3 shows "3" and 0
            // hides the badge.
            InboxPanelControl.UnreadCountChanged += (count) =>
            {
                InboxBadge.Value = count.ToString();
                InboxBadge.Visibility = count > 0 ? Visibility.Visible : Visibility.Collapsed;
            };
            // The launch data's inbox (now and on each refresh) fills the panel.
            InboxManager.Register(OnInboxGet);

            InitilizeButtons();

            // The terms check runs on Loaded rather than here, because it awaits a dialog and may
            // shut the application down.
            Loaded += MainMenu_Loaded;
            // The null-conditional call does nothing when no one is waiting. TrySetResult also
            // does not throw if the waiter was already completed.
            WaitForInstanceSource?.TrySetResult(this);
        }

        #region Tests
        private async void TestSupportValueMoment_Click(object sender, RoutedEventArgs e)
        {

        }

        private async void TestSupportSoftLimit_Click(object sender, RoutedEventArgs e)
        {
            // Only requests a Firebase ID token and discards it.
            await Components.firebase.FirebaseControl.Instance.Client.User.GetIdTokenAsync();
        }

        private void TestSupportReminder_Click(object sender, RoutedEventArgs e)
        {

        }
        #endregion
        private void InitilizeButtons()
        {
            copyrightText.MouseLeftButtonUp += (s, e) =>
            {
                Misc.OpenUrl("https://www.studio.example/");
            };
        }

        private void BugButtonClick(object sender, RoutedEventArgs e)
        {
            Misc.OpenUrl("https://forms.example/bug-report");
        }

        private void LanguageClick(object sender, RoutedEventArgs e)
        {
            SettingsPageNew.Instance.ShowLanguagePage();
        }

        private void FeedBackClick(object sender, RoutedEventArgs e)
        {
            Misc.OpenUrl("https://forms.example/feedback");
        }

        private async void RateClick(object sender, RoutedEventArgs e)
        {
            // Any failure to open the Store review page is swallowed, so the button then does
            // nothing visible.
            try
            {
                var options = new global::Windows.System.LauncherOptions
                {
                    // Directs the launcher to the Store app by its package family name.
                    TargetApplicationPackageFamilyName = "Microsoft.WindowsStore_8wekyb3d8bbwe"
                };
                _ = await Misc.OpenApp("ms-windows-store://review/?ProductId=YOUR_STORE_PRODUCT_ID", options);
            }
            catch (Exception) { }
        }

        private void SpotifyClick(object sender, RoutedEventArgs e)
        {
            SettingsPageNew.Instance.ShowSupporterPage();
        }

        private void BMAClick(object sender, RoutedEventArgs e)
        {
            OpenSupportLink();
        }

        private async void TestSupporterBtn_Click(object sender, RoutedEventArgs e)
        {
            await SupporterManager.ShowFeatureLockedDialog();
        }

        private void InboxButton_Click(object sender, RoutedEventArgs e)
        {
            InboxFlyout.IsOpen = true;
        }

        /// <summary>
        /// Returns Instance when it is not null. Otherwise it parks the caller on a new
        /// TaskCompletionSource that the constructor completes with the page it builds.
        /// </summary>
        internal static async Task<MainMenu> GetInstance()
        {
            if (Instance is not null)
                return Instance;

            WaitForInstanceSource = new TaskCompletionSource<MainMenu>();

            return await WaitForInstanceSource.Task;
        }

        internal void StopParticles()
        {
        }

        internal void StartParticles()
        {
        }

        #region Particles

        private void InitilizeParticles()
        {

        }
        #endregion

        private async void MainMenu_Loaded(object sender, RoutedEventArgs e)
        {
            DynamicValues.Register(setCopyRightText);
            if (!Settings.Instance.TermsAccepted)
            {
                var content = new TermsOfServiceOverlay();

                bool accepted = false;
                // The accept callback returns false, which keeps the dialog open and shows the
                // validation error until the overlay reports acceptance. The decline callback
                // returns true so that the dialog closes with accepted left false.
                await ContentDialog.ShowAsync(DialogParameters.Create(
                    content,
                    Translator.String("tos.button.accept"),
                    () =>
                    {
                        if (!content.IsAccepted)
                        {
                            content.ShowValidationError();
                            return false;
                        }

                        accepted = true;
                        return true;
                    },
                    Translator.String("tos.button.decline"),
                    () =>
                    {
                        accepted = false;
                        return true;
                    },
                    Translator.String("tos.dialog.title")
                ));

                // Declining, or closing the dialog any other way, leaves accepted false and ends
                // the application. The return stops the acceptance from being saved.
                if (!accepted)
                {
                    Application.Current.Shutdown();
                    return;
                }

                // The acceptance is saved so that the dialog is skipped on later starts.
                Settings.Instance.TermsAccepted = true;
                Settings.Instance.Save();
            }
        }

        private void setCopyRightText()
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(() => setCopyRightText());
                return;
            }
            copyrightText.Text = DynamicValues.Instance.Get("mainmenu.copyright.text", "© 2022-2024 Northwind Audio");
        }


        #region Support

        public void OpenSupportLink()
        {
            try
            {
                // The support URL comes from the dynamic values with a built-in fallback. Any
                // error while opening it is swallowed.
                Misc.OpenUrl(DynamicValues.Instance.Get("supporter.url", "https://app.studio.example/supporter"));
            }
            catch (Exception) { }
        }
        #endregion Support

        #region Animations

        private void ListenButtonClick(object sender, RoutedEventArgs e)
        {
            DeviceType type = default;
            if (sender is FrameworkElement fe)
            {
                // Maps the button's Tag to a device type. Any other Tag, or a sender that is not a
                // FrameworkElement, leaves the default value, which the check below treats as
                // nothing to listen to.
                type = fe.Tag switch
                {
                    "file" => DeviceType.File,
                    "microphone" => DeviceType.Microphone,
                    "desktop" => DeviceType.Desktop,
                    _ => default
                };
            }

            if (type != default)
            {
                ListenerNew.Listen(type);
            }
        }

        private void ContinuousRecognitionButton_Click(object sender, RoutedEventArgs e)
        {
            // Nothing happens if MainWindowNew.Instance is null.
            MainWindowNew.Instance?.Navigate.Page(new ContinuousDetectionPage());
        }

        private void ContinuousRecognitionSettingsButton_Click(object sender, RoutedEventArgs e)
        {
            // Owning the dialog by the main window keeps it tied to that window. ShowDialog blocks
            // until the dialog closes.
            var contRecSettWin = new ContinuousRecognitionSettingsWindow
            {
                Owner = MainWindowNew.Instance
            };
            contRecSettWin.ShowDialog();
        }

        private void BatchFileIdentificationButton_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.Instance.Navigate.Page(new BatchFileIdentificationPage());
        }

        #endregion Animations

        public void OnNavigatedTo()
        {
        }

        /// <summary>
        /// Shows the free trial success message. The restart button calls App.Restart(false) and
        /// returns false, so the button itself does not close the dialog; the Ok button does.
        /// </summary>
        internal static async Task ShowFreeTrialUI()
        {
            var control = new FeaturePremiumOnly1()
            {
                InfoTitle = Translator.String("freeTrial.success.title"),
                InfoMessage = Translator.String("freeTrial.success.desc")
            };

            await ContentDialog.ShowAsync(DialogParameters.Create(
                control,
                DialogButton.String(Translator.String("general.restartNow"), () =>
                {
                    App.Restart(false);
                    return false;
                }),
                DialogButton.Ok()
            ));
        }

        internal void OnInboxGet(InboxManager.InboxWrapper inbox)
        {
            // InboxManager may call this method from any thread. Off the UI thread it re-invokes
            // itself on the dispatcher and returns before touching the panel.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(() => OnInboxGet(inbox));
                return;
            }

            InboxPanelControl.UpdateInbox(inbox);

        }

        public bool IsSamePage(object content)
        {
            // Uses reference equality, so the result is true only for this exact page. Any other
            // MainMenu object, or content of another type, gives false.
            if (content is MainMenu b)
            {
                return b == this;
            }

            return false;
        }
    }
}
