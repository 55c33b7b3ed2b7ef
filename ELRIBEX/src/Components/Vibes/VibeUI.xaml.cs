/*
 * Code-behind for a track card in the vibe scroller: it binds to the track's MusicDataContext,
 * mirrors the shared VibePlayState play state and volume, and handles like, share, navigate and
 * play buttons. A card starts disabled and invisible to hit testing, and OnStartView and OnEndView
 * switch both as the card enters or leaves view. The play-state subscription is added on Loaded
 * and removed on Unloaded, while the volume handler stays for the card's lifetime. Like and
 * navigate first make sure History can find the track, fetching it through MusicGetter into
 * TemporaryHistory when it is absent.
 */
using HugeIconsWPF;
using JadShazamAPI;
using JadShazamAPI.Components.New;
using ELRIBEX.Views.Pages;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using Wpf.Ui.Controls;
using Application = System.Windows.Application;
using Button = Wpf.Ui.Controls.Button;
using UserControl = System.Windows.Controls.UserControl;

namespace ELRIBEX.Components.Vibes;

/// <summary>
/// Interaction logic for VibeUI.xaml
/// </summary>
public partial class VibeUI : UserControl
{
    public VibeUI(string id)
    {
        MusicDataContext = MusicDataContext.Get(id);
        InitializeComponent();
        IsEnabled = false;
        IsHitTestVisible = false;
        DataContext = MusicDataContext;
        Loaded += VibeUI_Loaded;
        // Cards are re-parented often: the shared-state handler lives only while loaded, and the
        // volume handler is added once.
        Unloaded += (_, _) => VibePlayState.Instance.PropertyChanged -= VibePlayState_PropertyChanged;
        volumeControlUI.OnVolumeChanged += (s, ev) => VibePlayState.Instance.Volume = ev.Volume;
        UpdateHashtagHeight();
        // Registers OnMusicChanged so the like icon refreshes when the track's data changes; the
        // handler marshals itself onto this card's dispatcher.
        MusicDataContext.FireOnMusicChanged(OnMusicChanged);
    }
    private bool nav = false;
    public MusicDataContext MusicDataContext { get; set; } = null;
    internal System.Windows.Controls.ProgressBar GetProgressBar() => progressBar;

    #region EventsLogic
    private void VibeUI_Loaded(object sender, RoutedEventArgs e)
    {
        UpdateHashtagHeight();
        UpdateLikeIcon();

        // Removing before adding keeps a single subscription even if Loaded fires twice without an
        // Unloaded in between.
        VibePlayState.Instance.PropertyChanged -= VibePlayState_PropertyChanged;
        VibePlayState.Instance.PropertyChanged += VibePlayState_PropertyChanged;

        // Pulls the current state because changes made while the card was unloaded were not
        // observed.
        SyncPlayState();
    }

    private void VibePlayState_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(VibePlayState.IsPlaying))
            SyncPlayState();
    }

    private void SyncPlayState()
    {
        PlayPauseIcon.Symbol = VibePlayState.Instance.IsPlaying
            ? HugeIconSymbol.PauseCircleIcon
            : HugeIconSymbol.PlayCircleIcon;

        // Other cards can change the shared volume, so the slider is brought back in line with it
        // here.
        volumeControlUI.volumeSlider.Value = VibePlayState.Instance.Volume;
    }

    private void OnMusicChanged(NewMusic music, MusicEditType type)
    {
        if (!Dispatcher.CheckAccess()) { Dispatcher.Invoke(() => OnMusicChanged(music, type)); return; }
        var _ = music;
        UpdateLikeIcon();
        UpdateHashtagHeight();
    }
    /// <summary>
    /// The button stays disabled during the awaits so repeated clicks cannot start a second toggle.
    /// Because exceptions are caught, the button is re-enabled and the update is raised on every
    /// path.
    /// </summary>
    private async void LikeButton_Click(object sender, RoutedEventArgs e)
    {
        LikeButton.IsEnabled = false;
        try
        {
            if (await GetMusicIfNotExists(MusicDataContext.Music))
            {
                await MusicDataContext.ToggleLike();
            }
        }
        catch(Exception) { }

        LikeButton.IsEnabled = true;
        MusicDataContext.InvokeUpdate(nameof(LikeButton_Click));
        LikeButton.InvalidateVisual();
    }
    /// <summary>
    /// Returns true only when History finds the track by id after the call. If the track is absent,
    /// it is fetched through MusicGetter and added to TemporaryHistory; a null result or empty Id
    /// returns false without adding anything.
    /// </summary>
    private static async Task<bool> GetMusicIfNotExists(NewMusic music)
    {
        if(music is null) return false;
        var history = History.Instance;
        if(await history.SearchMusicAsync(music.Id) is null)
        {
            var localMusic = await MusicGetter.GetMusicAsync(music.ToMusicGetterItem());
            if (string.IsNullOrEmpty(localMusic?.Id)) return false;
            history.TemporaryHistory.Add(localMusic);
        }
        return await history.SearchMusicAsync(music.Id) is not null;
    }
    public void RequestPause()
    {
        VibeScroller.Instance?.RequestPause();
    }
    private void CopyShareLink(object sender, RoutedEventArgs e)
    {
        NewMusicDetails.CopyShareLink(MusicDataContext.Music?.Id);
    }
    private async void NavigateToCurrentMusic(object sender, RoutedEventArgs e)
    {
        // nav blocks re-entry, so a second click during a pending navigation returns at once. The
        // finally block clears nav and hides the loading overlay even when the navigation throws.
        if (nav) return;
        nav = true;
        try
        {
            MainWindow.Instance.ShowLoading();
            if(await GetMusicIfNotExists(MusicDataContext.Music))
            {
                await NewMusicDetails.Navigate(MusicDataContext.Music);
            }
            else MainWindow.Instance.ShowCheckInternetConnection();
        }
        catch(Exception) { }
        finally 
        {
            MainWindow.Instance.HideLoading();
            nav = false;
        }
    }
    #endregion

    /// <summary>
    /// A null context or a false IsLiked both show the unliked icon.
    /// </summary>
    private void UpdateLikeIcon() =>
        LikeIcon.Symbol = MusicDataContext?.IsLiked == true ? HugeIconSymbol.HeartCheckIcon : HugeIconSymbol.FavouriteIcon;

    private void UpdateHashtagHeight()
    {
    }
    internal void OnStartView()
    {
        SetIsEnabled(true);
        UpdateHashtagHeight();
    }
    internal void OnEndView()
    {
        SetIsEnabled(false);
    }
    private void SetIsEnabled(bool isEnabled)
    {
        IsEnabled = isEnabled;
        IsHitTestVisible = isEnabled;
    }
    private void Button_Click(object sender, RoutedEventArgs e)
    {
        // Only flips the shared state; the icon updates through PropertyChanged and SyncPlayState.
        VibePlayState.Instance.TogglePlayPause();
    }
}
