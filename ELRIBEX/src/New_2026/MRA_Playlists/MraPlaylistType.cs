/*
 * Two playlist kinds; UserGenerated is zero and thus the default.
 */
namespace ELRIBEX.New_2026.MRA_Playlists
{
    public enum MraPlaylistType
    {
        UserGenerated,
        Album
    }
}
