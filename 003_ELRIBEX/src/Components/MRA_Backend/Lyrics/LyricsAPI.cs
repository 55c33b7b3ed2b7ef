namespace MRA_API.Lyrics
{
    /// <summary>Sources of plain lyrics (LyricsGetter.GetLyricsUnSynced).</summary>
    public enum LyricsAPI { Default, LewdHutao, LrcLib, MRA }

    /// <summary>Sources of time-synced lyrics (LyricsGetter.GetLyricsSynced).</summary>
    public enum SyncedLyricsAPI { LrcLib, MRA }
}
