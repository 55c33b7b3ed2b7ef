using JadShazamAPI.Components.New;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Media;

namespace ELRIBEX.Components.Data.Playlist.New_2026
{
    /// <summary>Marker of the optional playlist capabilities (IEditable, IDeleteable, IShareable...).</summary>
    public interface IPlaylistExtension { }

    /// <summary>A playlist that tells when its songs or texts changed (its page then reloads).</summary>
    public interface INotifyPlaylistChanged : IPlaylistExtension
    {
        event EventHandler? PlaylistChanged;
    }

    /// <summary>A playlist whose songs can be removed without a question each (the list page asks once for a selection).</summary>
    public interface IMusicRemovable : IPlaylistExtension
    {
        bool RemoveMusic(NewMusic music);
    }

    /// <summary>
    /// A list of songs shown in the library: its texts, artwork, songs and what opening it does.
    /// A negative MusicAmount means the count is unknown.
    /// </summary>
    public interface INewPlaylist
    {
        string Id { get; }
        string Title { get; }
        string Description { get; }
        int MusicAmount { get; }

        void OnClick();

        Task<ImageSource?> LoadImageAsync();

        /// <summary>Loads the artwork and hands it to <paramref name="onLoaded"/> (not called when there is none).</summary>
        async Task LoadImageAsync(Action<ImageSource> onLoaded)
        {
            var image = await LoadImageAsync();
            if (image != null) onLoaded?.Invoke(image);
        }

        Task<IEnumerable<NewMusic>> GetAllMusicListAsync();

        bool IsItemsDeleteable => false;

        string GetEmptyText() => string.Empty;

        /// <summary>True when the song was removed from the playlist (after any confirmation).</summary>
        Task<bool> RequestDeleteItemAsync(NewMusic music) => Task.FromResult(false);
    }

    /// <summary>The capability checks: each answers whether the playlist has it and hands it out.</summary>
    public static class NewPlaylistExtensions
    {
        public static bool IsEditable(this INewPlaylist playlist, out IEditable? editable) => Is(playlist, out editable);
        public static bool IsDeleteable(this INewPlaylist playlist, out IDeleteable? deleteable) => Is(playlist, out deleteable);
        public static bool IsSaveBookmarkable(this INewPlaylist playlist, out ISaveableBookmark? saveable) => Is(playlist, out saveable);
        public static bool IsShareable(this INewPlaylist playlist, out IShareable? shareable) => Is(playlist, out shareable);
        public static bool IsOwnable(this INewPlaylist playlist, out IOwnable? ownable) => Is(playlist, out ownable);
        public static bool MayHaveDuplicates(this INewPlaylist playlist, out IMayHaveDuplicates? duplicates) => Is(playlist, out duplicates);

        /// <summary>The artwork of the first song that has one (null when none has).</summary>
        public static Task<ImageSource?> LoadFirstArtworkAsync(IEnumerable<NewMusic> songs)
        {
            var first = songs?.FirstOrDefault(m => !string.IsNullOrEmpty(m?.ImageUrl));
            if (first == null) return Task.FromResult<ImageSource?>(null);
            var done = new TaskCompletionSource<ImageSource?>();
            MusicDataContext.FromMusic(first).HighImageLoader.OnFinalImageLoaded((_, image) => done.TrySetResult(image));
            return done.Task;
        }

        private static bool Is<T>(INewPlaylist playlist, out T? extension) where T : class, IPlaylistExtension
        {
            extension = playlist as T;
            return extension != null;
        }
    }
}
