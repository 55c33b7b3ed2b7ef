using JadShazamAPI.NewDevice;
using Lepo.i18n;
using Microsoft.Win32;
using NAudio.CoreAudioApi;
using System.Windows;
using System.Windows.Controls;
using Wpf.Ui.Appearance;
using Wpf.Ui.Controls;

namespace ELRIBEX.Views.Pages.New_2026.Settings
{
    /// <summary>
    /// The settings page: one scrolling page of sections; other code opens it at a section. What
    /// reads and writes the app's settings is in SettingsPageNew.Settings.cs.
    /// </summary>
    public partial class SettingsPageNew : System.Windows.Controls.Page
    {
        private static SettingsPageNew? _instance;
        /// <summary>Made on the UI thread, also when a downloader asks for it from its own thread.</summary>
        public static SettingsPageNew Instance
        {
            get
            {
                if (_instance is null)
                    App.RunOnUIAction(() => _instance ??= new SettingsPageNew());
                return _instance!;
            }
        }

        /// <summary>An audio endpoint to choose; the empty id is the system default.</summary>
        public record DeviceChoice(string Name, string Id);

        /// <summary>Set while the controls are filled, so filling them changes no setting.</summary>
        private bool loading;

        private SettingsPageNew()
        {
            InitializeComponent();
            loading = true;
            ApplyTexts();
            ThemeBox.ItemsSource = new[] { ApplicationTheme.Dark, ApplicationTheme.Light };
            BackdropBox.ItemsSource = Enum.GetValues<WindowBackdropType>();
            DesktopDeviceBox.ItemsSource = GetDevices(DataFlow.Render);
            MicrophoneDeviceBox.ItemsSource = GetDevices(DataFlow.Capture);
            SelectDevice(DesktopDeviceBox, NewDeviceManager.DesktopDevice.SelectedDeviceId);
            SelectDevice(MicrophoneDeviceBox, NewDeviceManager.MicrophoneDevice.SelectedDeviceId);
            LoadSettings();
            loading = false;
            Loaded += (_, _) => Components.Discord.SetStatus_Settings();
        }

        /// <summary>The texts of the page in the current language (again after a language change).</summary>
        private void ApplyTexts()
        {
            TitleText.Text = Translator.String("settings.title");
            LanguageSection.Title = Translator.String("settings.language.title");
            LanguageRow.Label = Translator.String("settings.language.label");
            AppearanceSection.Title = Translator.String("settings.appearance.title");
            ThemeRow.Label = Translator.String("settings.theme.label");
            BackdropRow.Label = Translator.String("settings.backdrop.label");
            HotkeySection.Title = Translator.String("settings.hotkeys.title");
            HotkeySection.Description = Translator.String("settings.hotkeys.description");
            DesktopHotkeyRow.Label = Translator.String("settings.hotkeys.desktop");
            MicrophoneHotkeyRow.Label = Translator.String("settings.hotkeys.microphone");
            DeviceSection.Title = Translator.String("settings.devices.title");
            DesktopDeviceRow.Label = Translator.String("settings.devices.desktop");
            MicrophoneDeviceRow.Label = Translator.String("settings.devices.microphone");
            DiscordSection.Title = Translator.String("settings.discord.title");
            DiscordRow.Label = Translator.String("settings.discord.label");
            CloseSection.Title = Translator.String("settings.close.title");
            CloseRow.Label = Translator.String("settings.close.label");
            CloseBox.ItemsSource = new[] { Translator.String("settings.close.minimize"), Translator.String("settings.close.close") };
            DownloadSection.Title = Translator.String("settings.download.title");
            DownloadButton.Content = Translator.String("settings.download.choose");
            SupporterSection.Title = Translator.String("settings.supporter.title");
            SupportButton.Content = Translator.String("settings.supporter.support");
            BackupButton.Content = Translator.String("supporter.features.backup.title");
        }

        /// <summary>The active endpoints of one direction after the system default; none off Windows.</summary>
        private static List<DeviceChoice> GetDevices(DataFlow flow)
        {
            var devices = new List<DeviceChoice> { new(Translator.String("settings.devices.default"), "") };
            if (!OperatingSystem.IsWindows())
                return devices;
            try
            {
                using var enumerator = new MMDeviceEnumerator();
                foreach (var device in enumerator.EnumerateAudioEndPoints(flow, DeviceState.Active))
                    devices.Add(new(device.FriendlyName, device.ID));
            }
            catch (Exception ex)
            {
                GarmeTo.Debugg.WriteLine("Audio devices could not be listed: " + ex.Message);
            }
            return devices;
        }

        /// <summary>Selects the saved device; one that is gone shows as the system default.</summary>
        private static void SelectDevice(ComboBox box, string? id)
        {
            var devices = (List<DeviceChoice>)box.ItemsSource;
            box.SelectedItem = devices.FirstOrDefault(d => d.Id == (id ?? "")) ?? devices[0];
        }

        public void ShowSupporterPage() => ShowSection(SupporterSection);

        public void ShowLanguagePage() => ShowSection(LanguageSection);

        private void ShowSection(FrameworkElement section)
        {
            App.RunOnUIAction(() =>
            {
                NavigateHere();
                // After the frame has shown the page, so the section can be scrolled to.
                Dispatcher.BeginInvoke(() => section.BringIntoView(), System.Windows.Threading.DispatcherPriority.Loaded);
            });
        }

        /// <summary>
        /// Asks for the download folder (modal) and stores it before returning; the downloaders
        /// read it again right after. Cancelling leaves it as it was.
        /// </summary>
        public void SelectDownloadPath(object? caller, object? owner = null)
        {
            App.RunOnUIAction(() =>
            {
                var dialog = new OpenFolderDialog { Title = Translator.String("settings.download.title") };
                if (dialog.ShowDialog(owner as Window ?? Application.Current?.MainWindow) == true)
                {
                    StoreDownloadPath(dialog.FolderName);
                    DownloadRow.Label = dialog.FolderName;
                }
            });
        }

        private void DownloadPath_Click(object sender, RoutedEventArgs e) => SelectDownloadPath(this);

        /// <summary>Fills the controls from the settings and wires their changes (SettingsPageNew.Settings.cs).</summary>
        partial void LoadSettings();

        partial void NavigateHere();

        partial void StoreDownloadPath(string path);
    }
}
