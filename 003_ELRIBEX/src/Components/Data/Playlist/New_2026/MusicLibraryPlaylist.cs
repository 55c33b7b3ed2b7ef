using GarmeTo;
using JadShazamAPI.Components.New;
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
    public abstract class MusicLibraryPlaylist : INewPlaylist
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
        public virtual void OnClick() => OpenPage?.Invoke(this);

        /// <summary>Set by the playlist page: shows the page of a playlist.</summary>
        public static Action<INewPlaylist>? OpenPage { get; set; }

        public Task<IEnumerable<NewMusic>> GetAllMusicListAsync() =>
            Task.FromResult<IEnumerable<NewMusic>>(List?.GetMusicList() ?? new List<NewMusic>());

        public Task<ImageSource?> LoadImageAsync()
        {
            var first = List?.GetMusicList().Find(m => !string.IsNullOrEmpty(m.ImageUrl));
            if (first == null) return Task.FromResult<ImageSource?>(null);
            var done = new TaskCompletionSource<ImageSource?>();
            MusicDataContext.FromMusic(first).HighImageLoader.OnFinalImageLoaded((_, image) => done.TrySetResult(image));
            return done.Task;
        }

        public Task LoadImageAsync(Action<ImageSource> onLoaded) =>
            LoadImageAsync().ContinueWith(t => { if (t.Result != null) onLoaded?.Invoke(t.Result); }, TaskContinuationOptions.OnlyOnRanToCompletion);

        protected void RaisePlaylistChanged()
        {
            Debugg.WriteLine($"Playlist {Id} changed");
            PlaylistChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
