/*
 * Fills the settings page's controls from the shared settings object and wires each one so that a
 * user's change is applied at once and saved. Most handlers go through Change, which does nothing
 * while the loading flag is set. The constructor sets that flag around LoadSettings, and
 * ShowCloseAction sets it while it reselects the close choice, so filling a control never writes a
 * setting. A language change reloads the page texts and the close choices. Theme and backdrop
 * changes both reapply the window theme, and the supporter status arrives later from an async
 * server check.
 */
using ELRIBEX.Components;
using ELRIBEX.Components.Enums;
using ELRIBEX.Components.Helpers;
using ELRIBEX.Components.Scripts;
using ELRIBEX.New_2026.Supporters;
using ELRIBEX.Views.Windows.New.Page;
using JadShazamAPI.NewDevice;
using Lepo.i18n;
using System.Windows.Controls;
using Wpf.Ui.Appearance;
using Wpf.Ui.Controls;

namespace ELRIBEX.Views.Pages.New_2026.Settings
{
    using AppSettings = ELRIBEX.Components.Data.Settings;

    /// <summary>
    /// The settings the page changes: each change is applied at once and saved.
    /// </summary>
    public partial class SettingsPageNew
    {
        private static AppSettings S => AppSettings.Instance;

        partial void NavigateHere() => App.Navigate?.Settings();

        partial void StoreDownloadPath(string path)
        {
            Files.Mp3DownloadPath = path;
            S.Save();
        }

        partial void LoadSettings()
        {
            LanguageBox.ItemsSource = LanguageLoader.supportedLangs;
            LanguageBox.SelectedIndex = LanguageLoader.CurrentLanguageIndex;
            LanguageBox.SelectionChanged += (_, _) => Change(() =>
            {
                // The setting changes only if LoadLanguage returns true; a failed load leaves
                // S.Language and the texts as they were.
                if (LanguageBox.SelectedItem is LanguageLoader.Language language && LanguageLoader.LoadLanguage(language))
                {
                    S.Language = language.LanguageCode;
                    // The close choices get new texts; refilling them must not change the setting.
                    loading = true;
                    ApplyTexts();
                    ShowCloseAction();
                    loading = false;
                }
            });

            // ThemeBox holds only Dark and Light, so every saved theme other than Light is shown
            // as Dark.
            ThemeBox.SelectedItem = S.Theme == ApplicationTheme.Light ? ApplicationTheme.Light : ApplicationTheme.Dark;
            ThemeBox.SelectionChanged += (_, _) => Change(() =>
            {
                S.Theme = (ApplicationTheme)ThemeBox.SelectedItem;
                MainWindow.Instance?.ApplyNewTheme(S.Theme);
            });
            BackdropBox.SelectedItem = S.BackdropType;
            BackdropBox.SelectionChanged += (_, _) => Change(() =>
            {
                // ApplyNewTheme reads the backdrop from the settings.
                S.BackdropType = (WindowBackdropType)BackdropBox.SelectedItem;
                MainWindow.Instance?.ApplyNewTheme(S.Theme);
            });

            // Hotkeys.Register* store the hotkey in the settings and save them.
            DesktopHotkey.Hotkey = S.ListenDektopHotkey;
            // Hotkey changes skip Change, so the loading flag does not block them and S.Save is
            // not called here.
            DesktopHotkey.OnHotkeyChanged += (_, hotKey) => Hotkeys.Instance.RegisterDesktop(hotKey);
            MicrophoneHotkey.Hotkey = S.ListenMicrophoneHotkey;
            MicrophoneHotkey.OnHotkeyChanged += (_, hotKey) => Hotkeys.Instance.RegisterMicrophone(hotKey);

            // Settings.SaveAsync stores the devices' selected ids.
            DesktopDeviceBox.SelectionChanged += (_, _) => Change(() => NewDeviceManager.DesktopDevice.SelectedDeviceId = ((DeviceChoice)DesktopDeviceBox.SelectedItem).Id);
            // The cast assumes every item is a DeviceChoice; an empty Id picks the system default
            // device.
            MicrophoneDeviceBox.SelectionChanged += (_, _) => Change(() => NewDeviceManager.MicrophoneDevice.SelectedDeviceId = ((DeviceChoice)MicrophoneDeviceBox.SelectedItem).Id);

            DiscordBox.IsChecked = S.DiscordEnable;
            DiscordBox.Click += (_, _) => Change(() =>
            {
                // IsChecked is a bool?, so only true enables Discord; null counts as off.
                S.DiscordEnable = DiscordBox.IsChecked == true;
                Discord.Set_Enabled(S.DiscordEnable);
            });

            ShowCloseAction();
            CloseBox.SelectionChanged += (_, _) => Change(() =>
            {
                // Read by MainWindowNew.OnClosing: minimise to the tray, or close the app.
                S.Close_IgnoreQuestion = true;
                // Either choice turns the close question off; index 0 means minimise, and any
                // other index means close.
                S.Close_IgnoreAction = CloseBox.SelectedIndex == 0 ? CloseConfirmationType.Minimize : CloseConfirmationType.Close;
            });

            // An empty or null path shows the translated "none" text instead.
            DownloadRow.Label = string.IsNullOrEmpty(Files.Mp3DownloadPath) ? Translator.String("settings.download.none") : Files.Mp3DownloadPath;

            SupporterText.Text = Translator.String("settings.supporter.no");
            // Not awaited, so the "no" text shown above stays until the server answers.
            _ = ShowSupporterState();
            SupportButton.Click += async (_, _) => await SupporterManager.ShowSupportUs();
            BackupButton.Click += (_, _) => App.Navigate?.Page(new BackupPage());
        }

        /// <summary>Applies a change made by the user (not while the page fills its controls) and saves.</summary>
        private void Change(Action apply)
        {
            // Handlers fired while controls are filled land here and are dropped, so nothing is
            // applied or saved.
            if (loading)
                return;
            apply();
            S.Save();
        }

        private void ShowCloseAction()
        {
            // The earlier flag is restored rather than cleared, so inside LoadSettings or the
            // language handler, where loading is already true, it stays true.
            bool wasLoading = loading;
            loading = true;
            // Index 0 only when the question is off and the action is Minimize; when the question
            // is still asked, index 1 is shown.
            CloseBox.SelectedIndex = S.Close_IgnoreQuestion && S.Close_IgnoreAction == CloseConfirmationType.Minimize ? 0 : 1;
            loading = wasLoading;
        }

        /// <summary>The supporter status as the server gives it (the billing stand-in: not a supporter).</summary>
        private async Task ShowSupporterState()
        {
            bool supporter = await SupporterSystem.IsSupporter(SupporterSystem.SupporterTiers.Supporter);
            SupporterText.Text = Translator.String(supporter ? "settings.supporter.yes" : "settings.supporter.no");
        }
    }
}
