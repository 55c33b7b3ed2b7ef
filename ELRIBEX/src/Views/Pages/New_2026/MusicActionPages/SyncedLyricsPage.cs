namespace ELRIBEX.Views.Pages.New_2026.MusicActionPages;

/// <summary>
/// The names other code uses of the synced lyrics page (its provider choice, the page shown, a jump
/// to a line). They stand apart from the page's view (SyncedLyricsPage.xaml.cs) so the downloaders
/// and helpers that name them build on their own.
/// </summary>
public partial class SyncedLyricsPage
{
    /// <summary>Where the song's audio for the synced lyrics comes from.</summary>
    public enum SyncedLyricProvider { None, Spotify, Youtube, LocalFile }

    /// <summary>The synced lyrics page shown now, or null.</summary>
    public static SyncedLyricsPage? Instance { get; protected set; }

    /// <summary>Moves playback to this point of the song (a clicked line's offset).</summary>
    public void JumpToTime(int milliseconds) => OnJumpToTime(milliseconds);

    partial void OnJumpToTime(int milliseconds);
}
