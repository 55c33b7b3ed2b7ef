using ELRIBEX.Components;
using ELRIBEX.Views.Pages.New_2026.MusicActionPages;
using JadShazamAPI.Components.New;

namespace ELRIBEX.Views.Windows.New.Page
{
    /// <summary>
    /// The synced lyrics player in its own window (<see cref="BaseWindow"/>): the same page as the
    /// details page's <see cref="SyncedLyricsPage"/>, stopped when the window closes.
    /// </summary>
    public class SyncedLyricsPage1 : SyncedLyricsPage
    {
        /// <summary>The synced lyrics window shown now, or null.</summary>
        public static new SyncedLyricsPage1? Instance { get; private set; }

        public SyncedLyricsPage1(BaseWindow window, NewMusic music, SyncedLyricProvider provider = SyncedLyricProvider.None)
        {
            Provider = provider;
            Instance = this;
            window.Closed += (_, _) =>
            {
                StopAndClear();
                if (Instance == this)
                    Instance = null;
            };
            SetMusic(MusicDataContext.FromMusic(music));
        }

        /// <summary>Opens the synced lyrics of a song in a window.</summary>
        public static BaseWindow Open(NewMusic music, SyncedLyricProvider provider = SyncedLyricProvider.None)
            => BaseWindow.Open(music.FullName, window => new SyncedLyricsPage1(window, music, provider));
    }
}
