using System.Windows;
using JadShazamAPI.Components.New;
using ELRIBEX.Components.Interfaces;
using ELRIBEX.Views.Pages;
using ELRIBEX.Views.Windows;

namespace ELRIBEX.Components.ExportData
{
    /// <summary>Opens the export for the songs of a list (history, liked, a playlist).</summary>
    public static class ExportLauncher
    {
        public static async Task Export(IPlaylistable list) => Export(await list.GetMusicsForIPlaylistable());

        /// <summary>Navigates the main window to the export page of these songs.</summary>
        public static void Export(IEnumerable<NewMusic> music)
        {
            var songs = music?.ToList() ?? [];
            GarmeTo.Debugg.WriteLine($"[Export] {songs.Count} songs");
            MainWindowNew.Instance?.Navigate.Page(new ExportSettingsPage(songs));
        }

        /// <summary>The older export window (JSON or CSV) for these songs, as a dialog.</summary>
        public static bool? ShowWindow(IEnumerable<NewMusic> music, Window owner = null)
        {
            var window = new ExportSettingsWindow { Owner = owner };
            window.AddSource(music);
            return window.ShowDialog();
        }
    }
}
