/*
 * Fills an album page in two stages: the given name and artist show at once, then an iTunes lookup
 * by id supplies the album record and its track rows. Control writes go through the dispatcher so
 * the load can run on any thread. Show hides the loading bar and lists the tracks; only when an
 * album record came back does it replace the texts and load the cover. Clicking a track opens that
 * song's details.
 */
using GarmeTo;
using ELRIBEX.Components.Helpers;
using ELRIBEX.Components.MRA_Backend.Types;
using ELRIBEX.Components.MRA_Backend.Types.Itunes;
using JadShazamAPI.Components.New;
using Newtonsoft.Json.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ELRIBEX.Views.Pages.New_2026.MusicActionPages;

/// <summary>An album: cover, name, artist, year and track count, and the album's songs found in the lookup.</summary>
public partial class AlbumDetails : Page
{
    private AlbumDetails()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Builds the page on the application's dispatcher, so callers on any thread get a control
    /// owned by the UI thread.
    /// </summary>
    public static AlbumDetails Create() => App.Current.Dispatcher.Invoke(() => new AlbumDetails());

    /// <summary>Shows the name and artist at once, then the album looked up by its id (from any thread).</summary>
    public async Task LoadAlbumDetails(string id, string name, string artistName)
    {
        Dispatcher.Invoke(() =>
        {
            nameText.Text = name;
            artistText.Text = artistName;
        });
        try
        {
            string json = await JadShazamAPI.Components.New.Getters.Itunes.Lookup(id);
            // An empty response gives null results, which leaves the album null and the track list
            // empty.
            var results = string.IsNullOrEmpty(json) ? null : JObject.Parse(json).Value<JArray>("results");
            var album = results?.Where(x => x.Value<string>("wrapperType") == "collection").Select(x => x.ToObject<ITunesAlbum>()).FirstOrDefault();
            // Each track row becomes a partial song with only a title, an Apple id and one artist.
            var tracks = results?.Where(x => x.Value<string>("wrapperType") == "track")
                .Select(x => new NewMusic
                {
                    Title = x.Value<string>("trackName"),
                    AppleId = x.Value<string>("trackId"),
                    Artists = new ArtistIdentifier(new List<Identifier> { Identifier.Create(x.Value<string>("artistId"), x.Value<string>("artistName")) }),
                }).ToList() ?? [];
            Dispatcher.Invoke(() => Show(album?.GetData(), tracks));
        }
        catch (Exception e)
        {
            Debugg.WriteLine($"[AlbumDetails.LoadAlbumDetails] {id}: {e.Message}");
            // On failure the given name and artist stay on screen and only the loading bar is
            // hidden.
            Dispatcher.Invoke(() => loadingBar.Visibility = Visibility.Collapsed);
        }
    }

    private void Show(AlbumCard? album, List<NewMusic> tracks)
    {
        loadingBar.Visibility = Visibility.Collapsed;
        tracksList.ItemsSource = tracks;
        if (album == null)
            return;
        nameText.Text = album.Name;
        artistText.Text = album.ArtistName;
        // Empty parts are dropped before joining, e.g. year 2020 with no genre and zero tracks
        // gives just "2020".
        infoText.Text = string.Join(" · ", new[] { album.ReleaseYear, album.PrimaryGenreName, album.TrackCount > 0 ? Lepo.i18n.Translator.MusicCount(album.TrackCount) : "" }.Where(s => !string.IsNullOrEmpty(s)));
        copyrightText.Text = album.Copyright;
        if (!string.IsNullOrEmpty(album.ImageUrl))
            BitmapGetter.FromUrl(album.ImageUrl, image => coverImage.Source = image);
    }

    private void Track_Click(object sender, RoutedEventArgs e)
    {
        if (sender is Button { Tag: NewMusic music })
            MainWindow.Instance.Navigate.MusicDetails(music);
    }
}
