/*
 * Builds the windowed synced lyrics page. The constructor records the provider, makes this page
 * the current Instance, calls StopAndClear when the host window closes, and then loads the song.
 * Open creates a BaseWindow around a new page.
 */
using ELRIBEX.Components;
using JadShazamAPI.Components.New;

namespace ELRIBEX.Views.Windows.New.Page
{
    public partial class SyncedLyricsPage1
    {
        public SyncedLyricsPage1(BaseWindow window, NewMusic music, SyncedLyricProvider provider = SyncedLyricProvider.None)
        {
            Provider = provider;
            Instance = this;
            window.Closed += (_, _) =>
            {
                StopAndClear();
                // A newer window may have taken Instance since this one opened, so it is cleared
                // only while it still points here.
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
