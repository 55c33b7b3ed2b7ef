using GarmeTo;
using HugeIconsWPF;
using JadShazamAPI;
using JadShazamAPI.Components.New;
using ELRIBEX.Components;
using ELRIBEX.Components.Interfaces;
using ELRIBEX.Components.Scripts;
using ELRIBEX.Views.Pages.MusicListPage;
using ELRIBEX.Views.Pages.New_2026.MusicActionPages;
using Lepo.i18n;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Wpf.Ui.Controls;
using Button = Wpf.Ui.Controls.Button;

namespace ELRIBEX.Views.Pages
{
    /// <summary>
    /// The details page of one song: cover, title, artists, album and links, with the song's actions
    /// (preview, artist, synced and plain lyrics, like, share, add to playlist, previous/next within
    /// the list it was opened from). Action pages are shown below the header through
    /// <see cref="MusicActionPageWrapper"/>.
    /// </summary>
    public partial class NewMusicDetails : System.Windows.Controls.Page, INavigationAware, IBackground
    {
        /// <summary>The details page currently shown, or null when none is.</summary>
        public static NewMusicDetails? Instance { get; private set; }

        private readonly MusicListPageParent? parent;
        private readonly int index;
        private readonly MusicActionPageWrapper actionWrapper = new();
        private MusicDataContext? context;
        private ImageSource? cover;
        private ImageLoaderBase? imageLoader;
        private Action<ImageSource>? setBackground;
        private NewMusic? linksAsked;

        public NewMusic? Music => context?.Music;

        public NewMusicDetails(NewMusic music, MusicListPageParent? parent = null, int index = -1) : this(parent, index)
        {
            SetContext(MusicDataContext.FromMusic(music));
        }

        /// <summary>
        /// Opens the song with this id; a song no loaded list holds is shown once its lookup ends.
        /// </summary>
        public NewMusicDetails(string musicId, MusicListPageParent? parent = null, int index = -1) : this(parent, index)
        {
            SetContext(MusicDataContext.Get(musicId));
        }

        private NewMusicDetails(MusicListPageParent? parent, int index)
        {
            this.parent = parent;
            this.index = index;
            InitializeComponent();

            previewButton.Content = Translator.String("pages.musicdetails.preview");
            artistButton.Content = Translator.String("pages.musicdetails.artist");
            syncedLyricsButton.Content = Translator.String("pages.musicdetails.syncedLyrics");
            lyricsButton.Content = Translator.String("pages.musicdetails.lyrics");
            shareButton.Content = Translator.String("pages.musicdetails.share");
            playlistButton.Content = Translator.String("pages.musicdetails.addToPlaylist");
            downloadButton.Content = Translator.String("pages.musicdetails.download");
            previousButton.ToolTip = Translator.String("pages.musicdetails.previous");
            nextButton.ToolTip = Translator.String("pages.musicdetails.next");

            // Previous/next only make sense inside a list.
            previousButton.IsEnabled = parent != null && index > 0;
            nextButton.IsEnabled = parent != null && index >= 0 && index + 1 < parent.GetMusicCount();

            actionFrame.Navigate(actionWrapper);
            Instance = this;
        }

        private void SetContext(MusicDataContext musicContext)
        {
            context = musicContext;
            DataContext = musicContext;
            musicContext.RemoveOnMusicChanged(OnMusicChanged);
            musicContext.FireOnMusicChanged(OnMusicChanged);
            ShowMusic();
        }

        /// <summary>The song was found, replaced, edited or (un)liked elsewhere.</summary>
        private void OnMusicChanged(NewMusic music, MusicEditType type) => Dispatcher.BeginInvoke(ShowMusic);

        private void ShowMusic()
        {
            var music = context?.Music;
            if (music == null)
                return;

            titleText.Text = music.Title;
            artistText.Text = music.ArtistText;
            albumText.Text = string.IsNullOrEmpty(music.ReleaseYear) ? music.Album?.Name : $"{music.Album?.Name} ({music.ReleaseYear})";
            albumText.Visibility = string.IsNullOrEmpty(music.Album?.Name) ? Visibility.Collapsed : Visibility.Visible;
            previewButton.IsEnabled = !string.IsNullOrEmpty(music.PreviewAudio);
            artistButton.IsEnabled = music.Artists?.Any(a => !string.IsNullOrEmpty(a.Id)) == true;
            PopulateLinks(music);
            UpdateLikeState();
            Discord.SetStatus_Viewing(music);

            // The loaders are renewed when the song changes: listen to the current one once.
            var loader = context!.HighImageLoader;
            if (ReferenceEquals(loader, imageLoader))
                return;
            imageLoader = loader;
            loader.OnLoadImage((_, image) => Dispatcher.Invoke(() =>
            {
                coverImage.Source = image;
                cover = image;
                if (image != null)
                    setBackground?.Invoke(image);
            }));
        }

        /// <summary>
        /// Shows the song's links; the link sources (PlatformApi.GetLinks) are asked once per song,
        /// and the links they add are shown while the page still shows that song.
        /// </summary>
        private async void PopulateLinks(NewMusic music)
        {
            linksPanel.Children.Clear();
            var links = music.Links;
            if (links == null)
                return;
            AddLink("Spotify", links.Spotify);
            AddLink("YouTube", links.Youtube);
            AddLink("Apple Music", links.AppleMusic);
            AddLink("Deezer", links.Deezer);
            AddLink("SoundCloud", links.SoundCloud);
            AddLink("Shazam", links.Shazam);
            if (ReferenceEquals(linksAsked, music))
                return;
            linksAsked = music;
            if ((await PlatformApi.GetLinks(music)).Count > 0 && ReferenceEquals(Music, music))
                PopulateLinks(music);
        }

        private void AddLink(string platform, string? url)
        {
            if (string.IsNullOrWhiteSpace(url))
                return;
            var button = new Button { Content = platform, Margin = new Thickness(0, 0, 6, 6), ToolTip = url };
            button.Click += (_, _) => Misc.OpenUrl(url);
            linksPanel.Children.Add(button);
        }

        /// <summary>Shows the like button for the song's current liked state.</summary>
        public void UpdateLikeState()
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(UpdateLikeState);
                return;
            }
            bool liked = Music?.IsLiked == true;
            likeButton.Content = Translator.String(liked ? "pages.musicdetails.unlike" : "pages.musicdetails.like");
            likeButton.Icon = new HugeIcon(liked ? HugeIconSymbol.HeartRemoveIcon : HugeIconSymbol.HeartAddIcon);
        }

        /// <summary>Tells the user that no lyrics were found for the song.</summary>
        public static void ShowLyricNotAvaliable()
        {
            App.RunOnUIAction(() => MainWindow.Instance?.ShowSnackBar(
                Translator.String("lyrics.notAvailable.message"),
                Translator.String("lyrics.notAvailable.title"),
                HugeIconSymbol.SubtitleIcon));
        }

        /// <summary>The public link that opens the song with this id (the server's "mra.share" format when known).</summary>
        public static string GetShareLink(string musicId)
        {
            string format = "https://app.example/?id={0}";
            GetShareFormat(ref format);
            return string.Format(format, Uri.EscapeDataString(musicId));
        }

        /// <summary>Reads the share link format from the server's dynamic values (NewMusicDetails.Share.cs).</summary>
        static partial void GetShareFormat(ref string format);

        /// <summary>
        /// Copies the song's share link to the clipboard and tells the user. False when there is no
        /// id or the clipboard is busy.
        /// </summary>
        public static bool CopyShareLink(string? musicId)
        {
            if (string.IsNullOrWhiteSpace(musicId))
                return false;
            string link = GetShareLink(musicId);
            bool copied = false;
            App.RunOnUIAction(() =>
            {
                try
                {
                    Clipboard.SetText(link);
                    copied = true;
                }
                catch (Exception e)
                {
                    Debugg.WriteLine($"[NewMusicDetails.CopyShareLink] {e.Message}");
                }
                if (copied)
                    MainWindow.Instance?.ShowSnackBar(link, Translator.String("pages.musicdetails.share.copied"), HugeIconSymbol.Link01Icon);
            });
            return copied;
        }

        /// <summary>
        /// Opens the details of a song; a song that lacks its details is completed by a lookup first
        /// (the song is shown as it is when the lookup fails).
        /// </summary>
        public static async Task Navigate(NewMusic music)
        {
            if (music == null)
                return;
            if (music.HasMissingValues())
            {
                try
                {
                    var full = await MusicSearch.GetMusicAsync(music.Id);
                    if (full != null)
                        music.MergeToThis(full);
                }
                catch (Exception e)
                {
                    Debugg.WriteLine($"[NewMusicDetails.Navigate] lookup failed: {e.Message}");
                }
            }
            MainWindow.Instance.Navigate.MusicDetails(music);
        }

        /// <summary>Shows an action page below the header, for this song.</summary>
        private void ShowAction<T>(T page) where T : System.Windows.Controls.Page, IMusicActionPage
        {
            if (context?.Music == null)
                return;
            actionWrapper.ShowPage(page, context);
            if (page.UseMusicImageAsBackground() && cover != null)
                setBackground?.Invoke(cover);
        }

        private void Preview_Click(object sender, RoutedEventArgs e) => ShowPreview();

        private void SyncedLyrics_Click(object sender, RoutedEventArgs e) => ShowSyncedLyrics();

        private void Artist_Click(object sender, RoutedEventArgs e) => ShowArtist(Music?.Artists?.FirstOrDefault(a => !string.IsNullOrEmpty(a.Id))?.Id);

        private void ArtistText_Click(object sender, System.Windows.Input.MouseButtonEventArgs e) => Artist_Click(sender, e);

        private void Lyrics_Click(object sender, RoutedEventArgs e)
        {
            if (Music != null)
                OpenLyrics(Music);
        }

        private void Playlist_Click(object sender, RoutedEventArgs e)
        {
            if (Music != null)
                ShowPlaylistMenu(Music);
        }

        // The actions live in NewMusicDetails.Actions.*.cs, one file per action page, so the page
        // itself builds while an action page does not yet.
        partial void ShowPreview();
        partial void ShowSyncedLyrics();
        partial void ShowArtist(string? artistId);
        partial void OpenLyrics(NewMusic music);
        partial void ShowPlaylistMenu(NewMusic music);

        private async void Like_Click(object sender, RoutedEventArgs e)
        {
            var music = Music;
            if (music == null)
                return;
            likeButton.IsEnabled = false;
            try
            {
                await History.Instance.ChangeLikeState(music, !music.IsLiked);
            }
            finally
            {
                likeButton.IsEnabled = true;
                UpdateLikeState();
            }
        }

        private void Share_Click(object sender, RoutedEventArgs e) => CopyShareLink(Music?.Id);

        private void Download_Click(object sender, RoutedEventArgs e)
        {
            if (Music != null)
                _ = Components.Downloads.GlobalDownloadManager.Instance.Download(Music);
        }

        private void Previous_Click(object sender, RoutedEventArgs e) => OpenNeighbour(-1);

        private void Next_Click(object sender, RoutedEventArgs e) => OpenNeighbour(1);

        /// <summary>
        /// The index of the neighbour <paramref name="step"/> away in a list of <paramref name="count"/>
        /// songs, or -1 when there is none (no position, or the list's end).
        /// </summary>
        public static int NeighbourIndex(int index, int step, int count)
        {
            if (index < 0)
                return -1;
            int target = index + step;
            return target >= 0 && target < count ? target : -1;
        }

        private async void OpenNeighbour(int step)
        {
            if (parent == null)
                return;
            int target = NeighbourIndex(index, step, parent.GetMusicCount());
            if (target < 0)
                return;
            var music = await parent.GetMusicAtIndex(target);
            if (music != null)
                MainWindow.Instance.Navigate.MusicDetails(music, parent, target);
        }

        public void OnBackgroundImageLoaded(Action<ImageSource> setBGImage)
        {
            setBackground = setBGImage;
            if (cover != null)
                setBGImage(cover);
        }

        public void OnNavigatedTo()
        {
            Instance = this;
            if (context != null)
            {
                context.RemoveOnMusicChanged(OnMusicChanged);
                context.FireOnMusicChanged(OnMusicChanged);
                ShowMusic();
            }
            UpdateLikeState();
            actionWrapper.OnNavigatedTo();
        }

        public void OnNavigatedFrom()
        {
            context?.RemoveOnMusicChanged(OnMusicChanged);
            actionWrapper.OnNavigatedFrom();
            if (Instance == this)
                Instance = null;
        }
    }
}
