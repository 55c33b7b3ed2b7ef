/*
 * Two enums for support moments and limits; each one's first member is zero.
 */
namespace ELRIBEX.Support
{
    public enum SupportMoment
    {
        SongIdentified,
        PlaylistCreated,
        SyncedLyricsUsed
    }

    public enum SupportLimit
    {
        BackupSlots,
        PublicPlaylists,
        ExtendedDiscovery
    }
}
