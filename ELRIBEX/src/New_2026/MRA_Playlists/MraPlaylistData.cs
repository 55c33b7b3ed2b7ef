/*
 * Defines the playlist record that MraPlaylistControl serializes as a list to the cloud file and
 * the local cache, along with the owner each playlist carries.
 */
using Newtonsoft.Json;
using ELRIBEX.Components.Data.Backup;
using ELRIBEX.Components.firebase;


namespace ELRIBEX.New_2026.MRA_Playlists;

public class Owner
{
    public string Id { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// Not serialized. An empty owner Id counts as the current user's, no signed-in user counts as
    /// not the owner, and otherwise the ids must match.
    /// </summary>
    [JsonIgnore]
    public bool IsOwner
    {
        get
        {
            if (string.IsNullOrEmpty(Id)) return true;
            var uid = FirebaseControl.Instance?.Client?.User?.Info?.Uid;
            if (string.IsNullOrEmpty(uid)) return false;
            return uid == Id;
        }
    }
}

public class MraPlaylistData
{
    public string Id { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public List<BackupData.MusicBackup> Musics { get; set; } = [];
    public Owner Owner { get; set; } = new();
    public string PublicId { get; set; } = string.Empty;
    public bool IsShared { get; set; }
    public bool IsAlbum { get; set; }
}
