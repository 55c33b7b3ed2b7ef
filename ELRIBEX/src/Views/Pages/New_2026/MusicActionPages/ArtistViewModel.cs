using ELRIBEX.Components.Data.Playlist.New_2026;
using ELRIBEX.Components.Helpers;
using ELRIBEX.Components.MRA_Backend.Types;
using JadShazamAPI.Components.New;
using System.Collections;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Media;
using Artist = ELRIBEX.Components.MRA_Backend.Types.Artist;

namespace ELRIBEX.Views.Pages.New_2026.MusicActionPages;

/// <summary>
/// What the artist page shows: the artist, albums (shown eight at a time), latest and featured
/// releases, top songs, similar artists, the "load more" cursors and busy flags.
/// </summary>
public class ArtistViewModel : INotifyPropertyChanged, IUpdateColors
{
    /// <summary>Albums shown before "show more".</summary>
    public const int AlbumPageSize = 8;

    private Artist? artist;
    private List<AlbumCard> albums = [];
    private List<AlbumCard> latestRelease = [];
    private List<AlbumCard> featuredAlbums = [];
    private List<NewMusic> songs = [];
    private List<ArtistCard> relatedArtists = [];
    private int albumsShownCount = AlbumPageSize;
    private bool isLoading = true, isLoadingMoreSongs, isLoadingMoreAlbums, isLoadingMoreSimilarArtists;
    private string? nextSongs, nextAlbums, nextSimilarArtists;

    public event PropertyChangedEventHandler? PropertyChanged;

    public Artist? Artist
    {
        get => artist;
        set { artist = value; if (value?.Colors != null) value.Colors.UpdateColorsObject = this; Raise(); Raise(nameof(Name)); Raise(nameof(Biography)); Raise(nameof(Background)); }
    }

    public string Name => artist?.Name ?? "";
    public string Biography => artist?.Biography ?? "";
    public Brush? Background => artist?.Colors == null ? null : new SolidColorBrush(artist.Colors.Background.ToMediaColor());

    /// <summary>Never null: a missing list from the server is empty.</summary>
    public List<AlbumCard> Albums { get => albums; set { albums = value ?? []; Raise(); Raise(nameof(AlbumsAdapted)); Raise(nameof(AlbumsShown)); } }
    public List<AlbumCard> LatestRelease { get => latestRelease; set { latestRelease = value ?? []; Raise(); } }
    public List<AlbumCard> FeaturedAlbums { get => featuredAlbums; set { featuredAlbums = value ?? []; Raise(); } }
    public List<NewMusic> Songs { get => songs; set { songs = value ?? []; Raise(); } }
    public List<ArtistCard> RelatedArtists { get => relatedArtists; set { relatedArtists = value ?? []; Raise(); } }

    public string? NextSongs { get => nextSongs; set { nextSongs = value; Raise(); Raise(nameof(HasMoreSongs)); } }
    public string? NextAlbums { get => nextAlbums; set { nextAlbums = value; Raise(); Raise(nameof(HasMoreAlbums)); } }
    public string? NextSimilarArtists { get => nextSimilarArtists; set { nextSimilarArtists = value; Raise(); Raise(nameof(HasMoreSimilarArtists)); } }
    public bool HasMoreSongs => !string.IsNullOrEmpty(nextSongs);
    public bool HasMoreAlbums => !string.IsNullOrEmpty(nextAlbums);
    public bool HasMoreSimilarArtists => !string.IsNullOrEmpty(nextSimilarArtists);

    public bool IsLoading { get => isLoading; set { isLoading = value; Raise(); } }
    public bool IsLoadingMoreSongs { get => isLoadingMoreSongs; set { isLoadingMoreSongs = value; Raise(); } }
    public bool IsLoadingMoreAlbums { get => isLoadingMoreAlbums; set { isLoadingMoreAlbums = value; Raise(); } }
    public bool IsLoadingMoreSimilarArtists { get => isLoadingMoreSimilarArtists; set { isLoadingMoreSimilarArtists = value; Raise(); } }

    /// <summary>How many of the albums are shown.</summary>
    public int AlbumsShownCount { get => albumsShownCount; set { albumsShownCount = Math.Max(0, value); Raise(); Raise(nameof(AlbumsShown)); } }

    /// <summary>All albums as playlist cards (opening an album's page on click).</summary>
    public IList AlbumsAdapted => albums.Select(a => new AlbumCardPlaylistAdapter(a, ArtistDetails.NavigateToAlbumPage)).ToList();

    /// <summary>The albums shown now: the first <see cref="AlbumsShownCount"/> cards.</summary>
    public IList AlbumsShown => AlbumsAdapted.Cast<object>().Take(albumsShownCount).ToList();

    /// <summary>Recomputes the colours (theme or monotone preference changed).</summary>
    public void UpdateColors() => Raise(nameof(Background));

    private void Raise([CallerMemberName] string? name = null) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));

    /// <summary>An album shown as a playlist card; clicking it opens the album.</summary>
    public class AlbumCardPlaylistAdapter : INewPlaylist
    {
        private readonly Action<AlbumCard> onClick;

        public AlbumCard Album { get; }

        public AlbumCardPlaylistAdapter(AlbumCard album, Action<AlbumCard> onClick)
        {
            Album = album;
            this.onClick = onClick;
        }

        public string Id => Album.Id;
        public string Title => Album.Name;
        public string Description => string.IsNullOrEmpty(Album.ReleaseYear) ? Album.ArtistName : $"{Album.ArtistName} · {Album.ReleaseYear}";
        public int MusicAmount => Album.TrackCount;

        public void OnClick() => onClick(Album);

        public async Task<ImageSource?> LoadImageAsync()
            => string.IsNullOrEmpty(Album.ImageUrl) ? null : await BitmapGetter.FromUrlAsync(Album.ImageUrl);

        /// <summary>The album's songs are on its own page; the card holds none.</summary>
        public Task<IEnumerable<NewMusic>> GetAllMusicListAsync() => Task.FromResult(Enumerable.Empty<NewMusic>());

        public override bool Equals(object? obj) => obj is AlbumCardPlaylistAdapter other && other.Id == Id;
        public override int GetHashCode() => Id?.GetHashCode() ?? 0;
    }
}
