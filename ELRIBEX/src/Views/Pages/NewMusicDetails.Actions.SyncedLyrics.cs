using ELRIBEX.Views.Pages.New_2026.MusicActionPages;

namespace ELRIBEX.Views.Pages
{
    public partial class NewMusicDetails
    {
        /// <summary>Plays the song with its synced lyrics below the header.</summary>
        partial void ShowSyncedLyrics() => ShowAction(new SyncedLyricsPage());
    }
}
