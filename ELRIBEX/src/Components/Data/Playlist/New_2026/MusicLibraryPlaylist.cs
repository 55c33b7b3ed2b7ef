using GarmeTo;
using JadShazamAPI.Components.New;
using ELRIBEX.Pages.Playlists;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Media;
using MusicList = JadShazamAPI.MusicList;

namespace ELRIBEX.Components.Data.Playlist.New_2026
{
    /// <summary>
    /// A playlist over one of the library's song lists (history, liked). Its artwork is the newest
    /// song's; with <c>followChanges</c> each change of the list raises PlaylistChanged.
    /// </summary>
    public abstract class MusicLibraryPlaylist : INewPlaylist, IMusicRemovable, INotifyPlaylistChanged
    {
        protected MusicList List { get; }

        public event EventHandler? PlaylistChanged;

        protected MusicLibraryPlaylist(MusicList list, bool followChanges)
        {
            List = list;
            if (followChanges && list != null)
                list.Changed += (_, _) => RaisePlaylistChanged();
        }

        public abstract string Id { get; }
        public abstract string Title { get; }
        public virtual string Description => string.Empty;
        public virtual int MusicAmount => List?.GetMusicAmount() ?? 0;
        public virtual bool IsItemsDeleteable => false;

        public virtual string GetEmptyText() => string.Empty;

        public virtual Task<bool> RequestDeleteItemAsync(NewMusic music) => Task.FromResult(false);

        /// <summary>Opens the playlist's song page.</summary>
        public virtual void OnClick() => App.Navigate.Page(PlaylistPage.PlaylistPageCache.GetPlaylistPage(this));

        /// <summary>Removes the song from the list (saved by the history), without asking.</summary>
        public virtual bool RemoveMusic(NewMusic music) => IsItemsDeleteable && music != null && List != null && List.Remove(music);

        public Task<IEnumerable<NewMusic>> GetAllMusicListAsync() =>
            Task.FromResult<IEnumerable<NewMusic>>(List?.GetMusicList() ?? new List<NewMusic>());

        public Task<ImageSource?> LoadImageAsync() =>
            NewPlaylistExtensions.LoadFirstArtworkAsync(List?.GetMusicList() ?? []);


        protected void RaisePlaylistChanged()
        {
            Debugg.WriteLine($"Playlist {Id} changed");
            PlaylistChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
