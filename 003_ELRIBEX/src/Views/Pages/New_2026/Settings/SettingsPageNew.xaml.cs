using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;

namespace ELRIBEX.Views.Pages.New_2026.Settings
{
    /// <summary>
    /// The settings page: one scrolling page of sections; other code opens it at a section.
    /// </summary>
    public partial class SettingsPageNew : Page
    {
        private static SettingsPageNew? _instance;
        public static SettingsPageNew Instance => _instance ??= new SettingsPageNew();

        private SettingsPageNew()
        {
            InitializeComponent();
        }

        public void ShowSupporterPage() => ShowSection(SupporterSection);

        public void ShowLanguagePage() => ShowSection(LanguageSection);

        private void ShowSection(FrameworkElement section)
        {
            App.RunOnUIAction(() => section.BringIntoView());
        }

        /// <summary>
        /// Asks for the download folder (modal) and stores it before returning; callers re-read it.
        /// </summary>
        public void SelectDownloadPath(object? caller, object? owner = null)
        {
            App.RunOnUIAction(() =>
            {
                var dialog = new OpenFolderDialog { Title = "Download folder" };
                if (dialog.ShowDialog() == true)
                    DownloadPathText.Text = dialog.FolderName;
            });
        }

        private void DownloadPath_Click(object sender, RoutedEventArgs e) => SelectDownloadPath(this);
    }
}
