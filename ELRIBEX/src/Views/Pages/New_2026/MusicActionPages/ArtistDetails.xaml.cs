using HugeIconsWPF;
using JadShazamAPI;
using JadShazamAPI.Components.New;
using ELRIBEX.Components;
using ELRIBEX.Components.Interfaces;
using ELRIBEX.Components.MRA_Backend;
using ELRIBEX.Components.MRA_Backend.Types;
using ELRIBEX.Components.MRA_Backend.Types.Itunes;
using ELRIBEX.Views.CustomControls;
using ELRIBEX.Views.CustomControls.Settings;
using ELRIBEX.Views.Pages.MusicListPage;
using ELRIBEX.Views.Windows;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Wpf.Ui.Controls;
using static ELRIBEX.Views.Pages.New_2026.MusicActionPages.ArtistViewModel;
using Artist = ELRIBEX.Components.MRA_Backend.Types.Artist;
using Color = System.Windows.Media.Color;
using DynamicScrollViewer = Wpf.Ui.Controls.DynamicScrollViewer;
using OpenUrlClick = ELRIBEX.Views.CustomControls.OpenUrlClick;
using PlaylistItemV2 = ELRIBEX.Views.CustomControls.PlaylistItemV2;

namespace ELRIBEX.Views.Pages.New_2026.MusicActionPages;

public partial class ArtistDetails : System.Windows.Controls.Page, IMusicActionPage, ELRIBEX.Components.Interfaces.INavigationAware
{
    private ELRIBEX.Components.Interfaces.NavigationCanceller navigationCanceller;
    private string _selectedArtistId;
    private JadShazamAPI.Components.New.NewMusic _music;
    private string? error;
    /// <summary>
    /// Ten minutes in milliseconds: 10 × 60 × 1000 = 600000.
    /// </summary>
    private const int CacheTtlMs = 10 * 60 * 1000;

    public bool UseMusicImageAsBackground()
    {
        return false;
    }

    public ArtistViewModel ViewModel { get; private set; }
    /// <summary>
    /// Captured when the page is constructed and refreshed on each OnNavigatedFrom.
    /// </summary>
    private bool wasMonotoneColorsSelected = ELRIBEX.Components.Data.Settings.Instance.PreferMonotoneColors;

    public ArtistDetails()
	{
		ViewModel = new ArtistViewModel();
		DataContext = ViewModel;
		InitializeComponent();

		navigationCanceller = new NavigationCanceller(OnCancelled);

		// Lets the wheel scroll the biography while the mouse is over it.
		MainScrollViewer.PreviewMouseWheel += MainScrollViewer_PreviewMouseWheel;
	}

	public void SetSelectedArtistId(string artistId)
	{
		this._selectedArtistId = artistId;
	}

	public void SetMusic(MusicDataContext musicDataContext)
    {
		var music = musicDataContext.Music;
        if (music == null)
        {
            return;
        }

        this._music = music;

		// A track with no music object is ignored. LoadArtistData starts its own task as well, so
		// the work runs off the caller's thread.
		Task.Run(() =>
		{
			LoadArtistData(music);
		});
	}

	private void OnCancelled()
	{
	}

	private void DisplayError(string v)
	{
		ELRIBEX.Components.Dialog.MessageBox.ShowOkAsync(v, "Error");
	}

	/// <summary>
	/// Loads artist data for the given track
	/// </summary>
	public void LoadArtistData(NewMusic music)
	{
		Task.Run(() => loadArtistData(music));
	}

	/// <summary>
	/// Loads artist data by artist name and ID
	/// </summary>
	public void LoadArtistData(string artistName, string artistId)
	{
		Task.Run(() => loadArtistData(artistName, artistId));
	}

    // loadArtistData loads the artist data from the API (cached)
    // and hands every fetched response, failed or not, over to HandleArtistData
    private async Task loadArtistData(NewMusic music)
    {
        MRAAPIResponse<Artist> fetchedResponse = null;
        // The factory returns null for any failed or error response. fetchedResponse is assigned
        // only inside the factory, so it is set exactly when this call fetched; a cache hit leaves
        // it null. The cache key is the track id plus the selected artist id, or "" when none is
        // selected.
        var artistData = await Cacher.CachedAsync(async () =>
        {
            fetchedResponse = await MRA_API.Artist.GetArtistData(music, _selectedArtistId);
            return (fetchedResponse.IsSuccess && fetchedResponse.Data != null && !fetchedResponse.Data.IsError())
                ? fetchedResponse.Data : null;
        }, CachePolicy.Fixed(TimeSpan.FromMilliseconds(CacheTtlMs)), music.Id, _selectedArtistId ?? "");

        if (fetchedResponse != null)
            await HandleArtistData(fetchedResponse);
        else if (artistData != null)
            await HandleCachedArtistData(artistData);
    }

    private async Task loadArtistData(string artistName, string artistId)
    {
        var response = await MRA_API.Artist.GetArtistData(artistName, artistId);
        await HandleArtistData(response);
    }

    /// <summary>
    /// Used only for cache hits, which pass successful, non-error data here. Unlike HandleArtistData, this path
    /// skips the id backfill, the mismatch checks and the iTunes album fallback.
    /// </summary>
    private Task HandleCachedArtistData(Artist artistData)
    {
        JadShazamAPI.History.Instance.TemporaryHistory.AddRangeIfNotExists(artistData.Songs);

        // Callers run on a pool thread via Task.Run, so view-model and panel updates are
        // marshalled to the UI thread.
        Dispatcher.Invoke(() =>
        {
            ViewModel.Artist = artistData;
            ViewModel.Albums = artistData.AlbumCards;
            ViewModel.LatestRelease = artistData.LatestRelease;
            ViewModel.FeaturedAlbums = artistData.FeaturedAlbums;
            ViewModel.Songs = artistData.Songs;
            ViewModel.RelatedArtists = artistData.Artists;
            ViewModel.NextSongs = artistData.NextSongsUrl;
            ViewModel.NextAlbums = artistData.NextAlbumsUrl;
            ViewModel.NextSimilarArtists = artistData.NextSimilarArtistsUrl;
            ViewModel.IsLoading = false;

            PopulateLinks(artistData.Links);
        });

        return Task.CompletedTask;
    }

    private async Task HandleArtistData(MRAAPIResponse<Artist> response)
    {
        var artistData = response.Data;

        // Backfill the id from the selected artist id when the backend didn't return one.
        if (artistData != null && string.IsNullOrEmpty(artistData.Id))
            artistData.Id = _selectedArtistId;

        if (!response.IsSuccess || artistData == null || artistData.IsError())
        {
            this.error = response.ErrorMessage ?? artistData?.GetError() ?? "Failed to load artist data.";
            // When HandleError reports the error as handled, navigation is cancelled and the
            // mismatch repair is skipped.
            if (await MainWindowNew.HandleError(response))
            {
                navigationCanceller.CancelNavigation();
                return;
            }

            // When the artist was not found, check whether the track's artist under the
            // selected id is inconsistent and, if so, re-resolve the track's artists.
            if (response.GetErrorCode() == MRAErrorCodes.Not_Found)
            {
                bool mismatched = false;
                JadShazamAPI.History.Instance.EditMusic(_music, e =>
                {
                    // Once a mismatch is found, later invocations of the callback skip the
                    // comparison.
                    if (mismatched) return;
                    var match = e.Artists.GetIdentifier(_selectedArtistId);
                    if (match == null) return;
                    // artistData can be null on this error path, so the name is compared against
                    // null.
                    if (match.Id != _selectedArtistId || match.Name != artistData?.Name)
                        mismatched = true;
                }, JadShazamAPI.MusicEditType.Temporary);

                if (mismatched)
                    await ValidateArtistData();
            }

            // Every failure ends by cancelling navigation, whether or not the artists were
            // re-resolved.
            navigationCanceller.CancelNavigation();
            return;
        }

        // The mismatch check needs both a name and an id. After the backfill above, an empty id
        // can only remain when _selectedArtistId is also empty.
        if (!string.IsNullOrEmpty(artistData.Name) && !string.IsNullOrEmpty(artistData.Id))
        {
            // Mismatch when the track's artist under the selected id differs from the
            // returned artist in id or name, or the returned id differs from the requested one.
            bool mismatched = false;
            JadShazamAPI.History.Instance.EditMusic(_music, e =>
            {
                if (mismatched) return;
                var match = e.Artists.GetIdentifier(_selectedArtistId);
                if (match == null) return;
                if (match.Id != artistData.Id || _selectedArtistId != artistData.Id
                    || match.Name != artistData.Name)
                    mismatched = true;
            }, JadShazamAPI.MusicEditType.Temporary);

            if (mismatched)
                await ValidateArtistData();
        }

        JadShazamAPI.History.Instance.TemporaryHistory.AddRangeIfNotExists(artistData.Songs);

        Dispatcher.Invoke(() =>
        {
            ViewModel.Artist = artistData;
            ViewModel.Albums = artistData.AlbumCards;
            ViewModel.LatestRelease = artistData.LatestRelease;
            ViewModel.FeaturedAlbums = artistData.FeaturedAlbums;
            ViewModel.Songs = artistData.Songs;
            ViewModel.RelatedArtists = artistData.Artists;
            ViewModel.NextSongs = artistData.NextSongsUrl;
            ViewModel.NextAlbums = artistData.NextAlbumsUrl;
            ViewModel.NextSimilarArtists = artistData.NextSimilarArtistsUrl;
            ViewModel.IsLoading = false;

            PopulateLinks(artistData.Links);
        });

        // The iTunes lookup is only a fallback for when the backend returned neither albums nor
        // songs. Any failure in it is swallowed and leaves the page as already shown.
        try
        {
            if (ViewModel.Albums.Count > 0 || ViewModel.Songs.Count > 0)
            {
                return;
            }

            // Album ids are sent comma-separated, e.g. ids 11 and 22 become "11,22".
            string json = await JadShazamAPI.Components.New.Getters.Itunes.Lookup(String.Join(',', artistData.AlbumIds));
            JObject jObject = JObject.Parse(json);
            JToken? value = jObject.GetValue("results");
            if (value != null)
            {
                List<ITunesAlbum>? iTunesAlbums = value.ToObject<List<ITunesAlbum>>();
                List<AlbumCard>? albumCards = iTunesAlbums?
                    .Where(x => x.wrapperType == "collection")
                    .Select(x => x.GetData())
                    .ToList();

                // An empty result leaves the albums already shown in place.
                if (albumCards != null && albumCards.Count > 0)
                {
                    Dispatcher.Invoke(() =>
                    {
                        ViewModel.Albums = albumCards;
                    });
                }
            }
        }
        catch (Exception err)
        {
            //any errors
        }
    }

    // Looks up the track's artist ids on iTunes and, when any valid artists come back,
    // replaces the track's artists with them.
    private async Task ValidateArtistData()
    {
        try
        {
					// Every current artist id of the track goes into one lookup, e.g. ids 5 and 9
					// become "5,9".
					string json = await JadShazamAPI.Components.New.Getters.Itunes.Lookup(string.Join(",",_music.Artists.Select(x => x.Id)));
					if (json != null)
					{
						try
						{
							JArray results = JObject.Parse(json).Value<JArray>("results");

							if (results != null && results.Count > 0)
							{
                                // Results without an artist id are dropped, so the track's artists
                                // are replaced only when at least one usable id comes back.
                                List<Identifier> newArtists = results
                                    .Select(x => Identifier.Create(x.Value<string>("artistId"), x.Value<string>("artistName")))
                                    .Where(x => !x.IsIdEmpty())
                                    .ToList();

                                if (newArtists != null && newArtists.Count > 0)
                                {
                                    JadShazamAPI.History.Instance.EditMusic(_music, music =>
                                    {
                                        music.Artists = new ArtistIdentifier(newArtists);
                                        // DisplayText is rebuilt after assigning the new
                                        // identifier so that it combines the new names, not the
                                        // old ones.
                                        music.Artists.DisplayText = music.Artists.GetCombinedNames();
                                    }, JadShazamAPI.MusicEditType.Temporary);
                                }
							}
                            return;
						}
						catch (Exception ex)
						{
							return;
						}
					}
        }
        catch (Exception ex)
        {
            // Silently fail - validation is a bonus feature
        }
    }

    /// <summary>
    /// Renders the artist's per-platform profile links as clickable icon+label tiles
    /// from the <see cref="ArtistLinks"/>.
    /// </summary>
    private void PopulateLinks(ArtistLinks? links)
    {
        // Clearing first keeps a reload from duplicating tiles. With null links the panel stays
        // empty.
        LinksPanel.Children.Clear();

        if (links == null) return;

        // Spotify uses its own click action.
        AddPlatform("spotify", "Spotify", links.spotify,
            links.spotify != null ? new OpenSpotifyClick(links.spotify) : null);

        AddPlatform("youtube", "YouTube", links.youtube);
        AddPlatform("appleMusic", "Apple Music", links.appleMusic);
        AddPlatformIcon(HugeIconSymbol.InstagramIcon, "Instagram", links.instagram);
        AddPlatformIcon(HugeIconSymbol.TiktokIcon, "TikTok", links.tiktok);
        AddPlatformIcon(HugeIconSymbol.TwitterIcon, "X (Twitter)", links.twitter);
        AddPlatformIcon(HugeIconSymbol.Facebook01Icon, "Facebook", links.facebook);
        AddPlatformIcon(HugeIconSymbol.Globe02Icon, "Website", links.website);
        AddPlatform("shazam", "Shazam", links.shazamUrl);
    }

    /// <summary>
    /// Creates a platform button for a link; skips the tile when there's no URL.
    /// </summary>
    private void AddPlatform(string resourceName, string platformName, string? url, IClickAsync? clickAction = null)
    {
        if (string.IsNullOrWhiteSpace(url)) return;
        var tile = new MusicPlatformButtonResource
        {
            IconResourceName = resourceName,
            PlatformName = platformName,
        };
        // A supplied click action takes precedence over opening the URL.
        tile.SetUrl(clickAction ?? new ELRIBEX.Views.CustomControls.OpenUrlClick(url));
        tile.ToolTip = platformName;
        LinksPanel.Children.Add(tile);
    }

    /// <summary>
    /// Same as <see cref="AddPlatform(string,string,string,IClickAsync)"/> but with a themed
    /// HugeIcon (theme-recolorable).
    /// </summary>
    private void AddPlatformIcon(HugeIconSymbol icon, string platformName, string? url)
    {
        if (string.IsNullOrWhiteSpace(url)) return;
        var tile = new MusicPlatformButtonHugeIcon(icon)
        {
            PlatformName = platformName,
        };
        tile.SetUrl(new ELRIBEX.Views.CustomControls.OpenUrlClick(url));
        tile.ToolTip = platformName;
        // A resource reference, unlike a fixed brush, lets the icon colour follow theme changes.
        tile.SetResourceReference(Control.ForegroundProperty, "TextColor1Brush");
        LinksPanel.Children.Add(tile);
    }

    // Load more songs from API
    private async void LoadMoreSongs_Click(object sender, RoutedEventArgs e)
    {
        // No-op when there is no next page or no artist id is known yet.
        string? nextUrl = ViewModel.NextSongs;
        string? artistId = ViewModel.Artist?.Id;
        if (string.IsNullOrEmpty(nextUrl) || string.IsNullOrEmpty(artistId))
            return;

        ViewModel.IsLoadingMoreSongs = true;

        try
        {
            var result = await MRA_API.Artist.GetMoreTopSongs(artistId, nextUrl);
            if (result.IsSuccess && result.Data != null)
            {
                JadShazamAPI.History.Instance.TemporaryHistory.AddRangeIfNotExists(result.Data.Items);

                Dispatcher.Invoke(() =>
                {
                    // Builds a new concatenated list and assigns it rather than adding to the
                    // existing list.
                    ViewModel.Songs = ViewModel.Songs.Concat(result.Data.Items).ToList();
                    ViewModel.NextSongs = result.Data.Next;
                });
            }
        }
        finally
        {
            // The busy flag is reset even when the request throws.
            ViewModel.IsLoadingMoreSongs = false;
        }
    }

    // Shows up to eight more of the albums already loaded on the client
    private void ShowMoreAlbumsLocally_Click(object sender, RoutedEventArgs e)
    {
        // Grows the visible count by eight but never past the adapted albums, e.g. 8 shown of 13
        // becomes 13.
        ViewModel.AlbumsShownCount = Math.Min(ViewModel.AlbumsShownCount + 8, ViewModel.AlbumsAdapted.Count);
    }

    // Load more albums from API
    private async void LoadMoreAlbums_Click(object sender, RoutedEventArgs e)
    {
        string? nextUrl = ViewModel.NextAlbums;
        string? artistId = ViewModel.Artist?.Id;
        if (string.IsNullOrEmpty(nextUrl) || string.IsNullOrEmpty(artistId))
            return;

        ViewModel.IsLoadingMoreAlbums = true;

        try
        {
            var result = await MRA_API.Artist.GetMoreAlbums(artistId, nextUrl, "full-albums");
            if (result.IsSuccess && result.Data != null)
            {
                Dispatcher.Invoke(() =>
                {
                    ViewModel.Albums = ViewModel.Albums.Concat(result.Data.Items).ToList();
                    ViewModel.NextAlbums = result.Data.Next;
                });
            }
        }
        finally
        {
            ViewModel.IsLoadingMoreAlbums = false;
        }
    }

    // Load more similar artists
    private async void LoadMoreSimilarArtists_Click(object sender, RoutedEventArgs e)
    {
        string? nextUrl = ViewModel.NextSimilarArtists;
        string? artistId = ViewModel.Artist?.Id;
        if (string.IsNullOrEmpty(nextUrl) || string.IsNullOrEmpty(artistId))
            return;

        ViewModel.IsLoadingMoreSimilarArtists = true;

        try
        {
            var result = await MRA_API.Artist.GetMoreSimilarArtists(artistId, nextUrl);
            if (result.IsSuccess && result.Data != null)
            {
                Dispatcher.Invoke(() =>
                {
                    ViewModel.RelatedArtists = ViewModel.RelatedArtists.Concat(result.Data.Items).ToList();
                    ViewModel.NextSimilarArtists = result.Data.Next;
                });
            }
        }
        finally
        {
            ViewModel.IsLoadingMoreSimilarArtists = false;
        }
    }

    // When the mouse is over the biography and it can still scroll in the wheel's
    // direction, scroll the biography and consume the event.
    private void MainScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
    {
        // Only act when the biography is under the mouse and has something to scroll.
        if (!BiographyScroll.IsMouseOver || BiographyScroll.ScrollableHeight <= 0)
            return;

        // A negative Delta means the wheel turned toward the user, i.e. scrolling down.
        bool mouseDown = e.Delta < 0;

        // The biography is already at its bottom.
        bool atBottom = BiographyScroll.VerticalOffset >= BiographyScroll.ScrollableHeight;
        // The biography is already at its top.
        bool atTop = BiographyScroll.VerticalOffset <= 0;

        // At an edge the event is left unhandled so the outer page scrolls instead.
        if ((mouseDown && !atBottom) || (!mouseDown && !atTop))
        {
            // Subtracting Delta moves the offset the wheel's way, e.g. Delta -120 at offset 40
            // gives 160.
            BiographyScroll.ScrollToVerticalOffset(BiographyScroll.VerticalOffset - e.Delta);
            e.Handled = true;
        }
    }

    // Navigate to the album page of the clicked album card.
    private void AlbumCard_Click(object sender, RoutedEventArgs e)
    {
        // The button's Tag carries the album id. An id not found in Albums is ignored.
        if (sender is System.Windows.Controls.Button { Tag: string albumId })
        {
            var albumCard = ViewModel.Albums.FirstOrDefault(a => a.Id == albumId);
            if (albumCard == null) return;
            NavigateToAlbumPage(albumCard);
        }
    }

    internal static void NavigateToAlbumPage(AlbumCard albumCard)
    {
        var albumPage = AlbumDetails.Create();

        // Album details start loading in the background before navigation, so the page is shown
        // while its data arrives.
        Task.Run(() => albumPage.LoadAlbumDetails(albumCard.Id, albumCard.Name, albumCard.ArtistName));

        App.Navigate.Page(albumPage);
    }

    /// <summary>
    /// Wires a freshly-realized PlaylistItemV2 card with its adapter and the
    /// navigation callback.
    /// </summary>
    private void AlbumCard_Loaded(object sender, RoutedEventArgs e)
    {
        if (sender is not PlaylistItemV2 item) return;

        // The card's DataContext may be a raw AlbumCard, which gets wrapped here, or an adapter
        // already built by the view model.
        if (item.DataContext is AlbumCard card)
            item.Set(new ArtistViewModel.AlbumCardPlaylistAdapter(card, NavigateToAlbumPage));
        else if (item.DataContext is ArtistViewModel.AlbumCardPlaylistAdapter adapter)
            item.Set(adapter);
    }

    public void OnNavigatedTo()
	{
        navigationCanceller.OnNavigatedTo();

        // Colours are refreshed only if the monotone preference changed while this page was away.
        if (wasMonotoneColorsSelected != ELRIBEX.Components.Data.Settings.Instance.PreferMonotoneColors)
        {
			ViewModel?.UpdateColors();
		}
    }

    public void OnNavigatedFrom()
    {
        navigationCanceller?.OnNavigatedFrom();
		// Records the preference on leaving so the next OnNavigatedTo can detect a change.
		this.wasMonotoneColorsSelected = ELRIBEX.Components.Data.Settings.Instance.PreferMonotoneColors;
    }

    private void MusicBox2026_1_Loaded(object sender, RoutedEventArgs e)
    {
        if (sender is not ELRIBEX.Views.Pages.MusicListPage.MusicBox2026_1 musicBox)
            return;

        // disable delete button for related songs
        musicBox.AllowDeleteButton = false;
        // set music
        if (musicBox.DataContext is NewMusic song)
            musicBox.SetMusic(song.Id);
    }
}
