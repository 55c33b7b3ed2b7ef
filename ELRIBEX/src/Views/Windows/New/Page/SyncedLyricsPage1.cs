using ELRIBEX.Views.Pages.New_2026.MusicActionPages;

namespace ELRIBEX.Views.Windows.New.Page
{
    /// <summary>
    /// The synced lyrics player in its own window (<see cref="BaseWindow"/>): the same page as the
    /// details page's <see cref="SyncedLyricsPage"/>, stopped when the window closes.
    /// </summary>
    public partial class SyncedLyricsPage1 : SyncedLyricsPage
    {
        /// <summary>The synced lyrics window shown now, or null.</summary>
        public static new SyncedLyricsPage1? Instance { get; private set; }
    }
}
