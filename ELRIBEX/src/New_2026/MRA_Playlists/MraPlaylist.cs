using ELRIBEX.Components.Data.Backup;
using ELRIBEX.Components.Data.Playlist.New_2026;
using ELRIBEX.Pages.Playlists;
using JadShazamAPI.Components.New;
using Lepo.i18n;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Media;

namespace ELRIBEX.New_2026.MRA_Playlists;

/// <summary>
/// A user playlist as the library shows it, over its saved data (songs kept as id backups). The
/// edits go through MraPlaylistControl, which saves them to the local cache and the cloud.
/// </summary>
public class MraPlaylist : INewPlaylist, IEditable, IDeleteable, IOwnable, IMusicRemovable, INotifyPlaylistChanged
{
    internal MraPlaylistData _localData;
    private List<NewMusic>? songs;

    public event EventHandler? PlaylistChanged;

    public MraPlaylist(MraPlaylistData data)
    {
        _localData = data ?? new MraPlaylistData();
    }

    public MraPlaylistData Data => _localData;

    public string Id => GetEffectiveId();
    public string Title => Data.Name ?? string.Empty;
    public string Description => Data.Description ?? string.Empty;
    public int MusicAmount => Data.Musics?.Count ?? 0;
    public MraPlaylistType Type => Data.IsAlbum ? MraPlaylistType.Album : MraPlaylistType.UserGenerated;

    /// <summary>The private id, or the shared id when the playlist has no private one.</summary>
    public string GetEffectiveId() => string.IsNullOrEmpty(Data.Id) ? Data.PublicId ?? string.Empty : Data.Id;

    /// <summary>True for the private id and for the shared id.</summary>
    public bool MatchesId(string id) =>
        !string.IsNullOrEmpty(id) && (id == Data.Id || (!string.IsNullOrEmpty(Data.PublicId) && id == Data.PublicId));

    public bool MatchesId(ISet<string> ids) => ids != null && ids.Any(MatchesId);

    public bool ContainsMusicId(string musicId) => Data.Musics.Any(m => m.MatchesId(musicId));

    /// <summary>The data changed (edited or replaced by the cloud copy): songs are read again.</summary>
    public void MarkEdited()
    {
        songs = null;
        PlaylistChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>Appends the song unless the playlist has it already.</summary>
    internal void InsertMusicInternal(NewMusic music)
    {
        if (music == null || music.GetIds().Any(ContainsMusicId)) return;
        Data.Musics.Add(new BackupData.MusicBackup(music));
        MarkEdited();
    }

    internal void RemoveMusicInternal(string musicId)
    {
        if (Data.Musics.RemoveAll(m => m.MatchesId(musicId)) > 0)
            MarkEdited();
    }

    public void OnClick() => App.Navigate.Page(PlaylistPage.PlaylistPageCache.GetPlaylistPage(this));

    public async Task<IEnumerable<NewMusic>> GetAllMusicListAsync()
    {
        var current = songs;
        if (current != null) return current;
        current = (await Data.Musics.ToList().ToMusicEnumerable()).Where(m => m != null).ToList();
        songs = current;
        return current;
    }

    public async Task<ImageSource?> LoadImageAsync() =>
        await NewPlaylistExtensions.LoadFirstArtworkAsync(await GetAllMusicListAsync());


    public bool IsItemsDeleteable => IsOwner;

    public string GetEmptyText() => Translator.String("playlist.page.empty");

    public async Task<bool> RequestDeleteItemAsync(NewMusic music)
    {
        if (!IsItemsDeleteable || music == null) return false;
        bool confirmed = false;
        await Components.Dialog.ContentDialog.ShowYesNoAsync(Translator.String("page.history.removeconfirmation"), () => confirmed = true);
        return confirmed && RemoveMusic(music);
    }

    public bool RemoveMusic(NewMusic music)
    {
        var id = music?.GetIds().FirstOrDefault(ContainsMusicId);
        if (!IsItemsDeleteable || id == null) return false;
        MraPlaylistControl.Instance.RemoveFromPlaylist(Id, id);
        return true;
    }

    public Task<bool> EditAsync(string newTitle, string newDescription) =>
        Task.FromResult(MraPlaylistControl.Instance.EditPlaylist(Id, newTitle, newDescription));

    public async Task<bool> DeleteAsync()
    {
        var id = Id;
        var deleted = await MraPlaylistControl.Instance.DeletePlaylistAsync(id);
        if (deleted) PlaylistPage.PlaylistPageCache.Remove(id);
        return deleted;
    }

    public bool IsOwner => Data.Owner?.IsOwner ?? true;
    public string OwnerName => Data.Owner?.Name ?? string.Empty;

    public override string ToString() => Title;
}
