using CleanSelectionSystem;
using GarmeTo;
using JadShazamAPI;
using JadShazamAPI.Components.New;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using MediaColor = System.Windows.Media.Color;

namespace ELRIBEX.Components
{
    /// <summary>
    /// The one shared view state of a song id: the song, its image loaders, colours, like and
    /// selection state. Every list row, card and details page showing that id gets this same object.
    /// </summary>
    public class MusicDataContext : INotifyPropertyChanged, ISelectable
    {
        private static readonly ConcurrentDictionary<string, MusicDataContext> contexts = new(StringComparer.Ordinal);

        /// <summary>The context of this id; made on first use, resolving the song from the history lists or the search.</summary>
        public static MusicDataContext Get(string id)
        {
            id ??= string.Empty;
            return contexts.GetOrAdd(id, key => new MusicDataContext(key, null));
        }

        /// <summary>The context of the song's id, which then holds this song when it had none yet.</summary>
        public static MusicDataContext FromMusic(NewMusic music)
        {
            if (music == null) return Get(string.Empty);
            var context = contexts.GetOrAdd(music.Id, key => new MusicDataContext(key, music));
            if (context.Music == null) context.SetMusic(music);
            return context;
        }

        /// <summary>Forgets every context (for example after the history was replaced by a restore).</summary>
        public static void ClearAll() => contexts.Clear();

        private NewMusic? music;
        private bool isSelected;
        private ImageLoaderBase? lowImageLoader, highImageLoader, ultraImageLoader;
        private event Action<NewMusic, MusicEditType>? MusicChanged;

        public event PropertyChangedEventHandler? PropertyChanged;

        public string Id { get; }

        private MusicDataContext(string id, NewMusic? music)
        {
            Id = id;
            if (music != null) this.music = music;
            else if (!string.IsNullOrWhiteSpace(id)) _ = ResolveAsync(id);
        }

        public NewMusic? Music => music;

        public string Title => music?.Title ?? string.Empty;
        public string ArtistText => music?.ArtistText ?? string.Empty;
        public bool IsLiked => music?.IsLiked ?? false;

        public bool IsSelected
        {
            get => isSelected;
            set
            {
                if (isSelected == value) return;
                isSelected = value;
                Notify(nameof(IsSelected));
            }
        }

        public ImageLoaderBase LowImageLoader => lowImageLoader ??= NewLoader(150);
        public ImageLoaderBase HighImageLoader => highImageLoader ??= NewLoader(300);
        public ImageLoaderBase UltraImageLoader => ultraImageLoader ??= NewLoader(500);

        private ImageLoaderBase NewLoader(int size) => new MusicArtworkLoader(music!, size);

        public ImageSource? Image => HighImageLoader.Image;

        /// <summary>The artwork colours (as the theme resolves them); transparent while the song has none.</summary>
        public MediaColor TextColor1 => ToMedia(music?.Colors?.TextColor1);
        public MediaColor TextColor2 => ToMedia(music?.Colors?.TextColor2);
        public MediaColor BackgroundColor => ToMedia(music?.Colors?.Background);
        /// <summary>The artwork's own background colour, never the theme's monotone one.</summary>
        public MediaColor BackgroundColorNonMonotone => ToMedia(music?.Colors?.background);
        public SolidColorBrush TextBrush1 => Frozen(TextColor1);
        public SolidColorBrush BackgroundBrush => Frozen(BackgroundColor);

        private static MediaColor ToMedia(System.Drawing.Color? c) =>
            c is { } v && v.A > 0 ? MediaColor.FromArgb(v.A, v.R, v.G, v.B) : Colors.Transparent;

        private static SolidColorBrush Frozen(MediaColor c)
        {
            var brush = new SolidColorBrush(c);
            brush.Freeze();
            return brush;
        }

        /// <summary>Makes the song with this id the context's song (from the lists, or fetched).</summary>
        public void SetMusic(string id)
        {
            if (!string.IsNullOrWhiteSpace(id) && music?.MatchesId(id) == true) return;
            var local = FindLocal(id);
            if (local != null) SetMusic(local);
            else if (!string.IsNullOrWhiteSpace(id)) _ = ResolveAsync(id);
        }

        public void SetMusic(NewMusic newMusic)
        {
            if (newMusic == null || ReferenceEquals(music, newMusic)) return;
            music = newMusic;
            ResetLoaders();
            RaiseMusicChanged(MusicEditType.Temporary);
        }

        private static NewMusic? FindLocal(string id)
        {
            var h = History.Instance;
            if (h == null || string.IsNullOrWhiteSpace(id)) return null;
            return h.LikedHistory.Find(id) ?? h.MusicHistory.Find(id) ?? h.TemporaryHistory.Find(id);
        }

        private async Task ResolveAsync(string id)
        {
            try
            {
                var found = FindLocal(id) ?? (History.Instance == null ? null : await History.Instance.SearchMusicAsync(id));
                if (found != null) SetMusic(found);
            }
            catch (Exception ex)
            {
                Debugg.WriteLine($"MusicDataContext: could not resolve {id}: {ex.Message}");
            }
        }

        /// <summary>Calls <paramref name="action"/> each time this context's song changes (replaced, edited, liked).</summary>
        public void FireOnMusicChanged(Action<NewMusic, MusicEditType> action)
        {
            if (action == null) return;
            MusicChanged -= action;
            MusicChanged += action;
        }

        public void RemoveOnMusicChanged(Action<NewMusic, MusicEditType> action) => MusicChanged -= action;

        /// <summary>Likes or unlikes the song through the history (saved), then notifies.</summary>
        public async Task ToggleLike()
        {
            if (music == null || History.Instance == null) return;
            await History.Instance.ChangeLikeState(music, !music.IsLiked);
            RaiseMusicChanged(MusicEditType.All);
        }

        /// <summary>Tells every binding and listener that the song's data changed.</summary>
        public void InvokeUpdate(string reason)
        {
            Debugg.WriteLine($"MusicDataContext {Id} update: {reason}");
            RaiseMusicChanged(MusicEditType.Temporary);
        }

        /// <summary>Re-reads the colours (after a theme change or a colour fill).</summary>
        public void UpdateColors()
        {
            Notify(nameof(TextColor1));
            Notify(nameof(TextColor2));
            Notify(nameof(BackgroundColor));
            Notify(nameof(BackgroundColorNonMonotone));
            Notify(nameof(TextBrush1));
            Notify(nameof(BackgroundBrush));
        }

        /// <summary>Drops the loaded images and the selection, so the next reader loads afresh.</summary>
        public void Reset()
        {
            IsSelected = false;
            ResetLoaders();
            Notify(nameof(Image));
        }

        private void ResetLoaders()
        {
            lowImageLoader = highImageLoader = ultraImageLoader = null;
        }

        private void RaiseMusicChanged(MusicEditType type)
        {
            Notify(string.Empty);
            if (music != null) MusicChanged?.Invoke(music, type);
        }

        private void Notify(string name)
        {
            var handler = PropertyChanged;
            if (handler == null) return;
            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher == null || dispatcher.CheckAccess()) handler(this, new PropertyChangedEventArgs(name));
            else dispatcher.BeginInvoke(() => handler(this, new PropertyChangedEventArgs(name)));
        }
    }
}
