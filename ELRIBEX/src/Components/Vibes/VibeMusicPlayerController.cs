/*
 * A WPF playback bar that drives whatever MP3Player its getter, supplied through Set, returns at
 * each access. While loaded, every rendered frame pushes the player's current second into the
 * progress bar and seek slider and re-raises the play/pause icon notification. Pressing the slider
 * sets IgnoreSeconds so frames stop overwriting it, and releasing it seeks to the slider value.
 * Volume lives in Settings.PreviewVolume and is copied into the player by Set and by each volume
 * change.
 */
using ELRIBEX.Components.Data;
using ELRIBEX.Components.Scripts;
using NAudio.Wave;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Wpf.Ui.Controls;
using Button = Wpf.Ui.Controls.Button;
using UserControl = System.Windows.Controls.UserControl;

namespace ELRIBEX.Components.Vibes;

/// <summary>
/// Interaction logic for VibeMusicPlayerController.xaml
/// </summary>
public partial class VibeMusicPlayerController : UserControl, INotifyPropertyChanged
{
    /// <summary>
    /// Raised by Play, by Pause and by every UpdateUI call, so while loaded it fires once per
    /// frame, not only on an actual change.
    /// </summary>
    public event EventHandler OnPlayPauseChanged;

    /// <summary>
    /// Optional, assigned from outside. It must be set before Set for its Maximum to be taken from
    /// the track length.
    /// </summary>
    public System.Windows.Controls.ProgressBar progressBar;

    #region Init

    //Base
    public VibeMusicPlayerController()
    {
        InitializeComponent();
        ChangeTheme();
        // Both are static events: attached only while the control is loaded, so a left page's
        // controller stops ticking (a finalizer could never run while they held it).
        Loaded += (_, _) =>
        {
            Wpf.Ui.Appearance.ApplicationThemeManager.Changed -= Theme_Changed;
            Wpf.Ui.Appearance.ApplicationThemeManager.Changed += Theme_Changed;
            CompositionTarget.Rendering -= CompositionTarget_Rendering;
            CompositionTarget.Rendering += CompositionTarget_Rendering;
        };
        Unloaded += (_, _) =>
        {
            Wpf.Ui.Appearance.ApplicationThemeManager.Changed -= Theme_Changed;
            CompositionTarget.Rendering -= CompositionTarget_Rendering;
        };
    }
    private void CompositionTarget_Rendering(object sender, EventArgs e)
    {
        // Null until Set has been called, or whenever the getter returns null.
        if (MusicPlayer == null)
            return;

        // Runs once per rendered frame; the millisecond time is divided as a double so the
        // fraction of a second is kept.
        UpdateUI(MusicPlayer.GetCurrentTimeMS() / 1000.0);
    }

    #endregion


    
    #region Public Methods

    /// <summary>
    ///     Plays the current music if is paused
    /// </summary>
    public void Play()
    {
        if (MusicPlayer == null)
            return;

        MusicPlayer.Play();

        // PlayPauseIcon is derived from IsPlaying, so bindings re-read it only after this
        // notification.
        NotifyPropertyChanged(nameof(PlayPauseIcon));
        InvokeOnPlayPauseChanged();
    }

    private void InvokeOnPlayPauseChanged()
    { 
        OnPlayPauseChanged?.Invoke(this,EventArgs.Empty);
    }

    /// <summary>
    ///     Pauses current music if is playing
    /// </summary>
    public void Pause()
    {
        if (MusicPlayer == null)
            return;

        MusicPlayer.Pause();

        NotifyPropertyChanged(nameof(PlayPauseIcon));
        InvokeOnPlayPauseChanged();
    }

  

    #endregion

    #region Handlers

    private void Theme_Changed(Wpf.Ui.Appearance.ApplicationTheme currentTheme, Color systemAccent)
    {
        ChangeTheme();
    }

    #endregion

    #region Methods

    private bool isDarkMode => Wpf.Ui.Appearance.ApplicationThemeManager.GetAppTheme() == Wpf.Ui.Appearance.ApplicationTheme.Dark;
    private void ChangeTheme()
    {
     
    }

    public void UpdateUI(double second)
    {
        // Marshals to the UI thread synchronously and re-enters, because the controls below may
        // only be touched there.
        if (!Dispatcher.CheckAccess())
        {
            Dispatcher.Invoke(() =>
            {
                UpdateUI(second);
            });
            return;
        }
        // Raised on every call so the icon follows playback changes made outside this control too.
        NotifyPropertyChanged(nameof(PlayPauseIcon));
        InvokeOnPlayPauseChanged();

        // The value is in seconds, the same unit as the Maximum set from GetTotalSeconds.
        if (!IgnoreSeconds && progressBar != null)
            progressBar.Value = second;
        // the seek slider follows too, so a release seeks from where the preview is
        if (!IgnoreSeconds)
            second_slider.Value = second;
    }

    private void PlayPause(object sender, RoutedEventArgs e) => PlayPause();

    #endregion

    #region

    Func<MP3Player> GetPlayerFunc;
    /// <summary>
    /// Re-evaluates the getter on each access, so the control always acts on the player the getter
    /// currently returns.
    /// </summary>
    MP3Player MusicPlayer { get => GetPlayerFunc?.Invoke(); }
    /// <summary>
    /// The maxima and volume are taken once, from the player present at this call; if the getter
    /// returns null here, they are left unchanged.
    /// </summary>
    public void Set(Func<MP3Player> GetPlayerFunc)
    {
        this.GetPlayerFunc = GetPlayerFunc;

        if (MusicPlayer != null)
        {
            if (progressBar != null)
                progressBar.Maximum = MusicPlayer.GetTotalSeconds();
            second_slider.Maximum = MusicPlayer.GetTotalSeconds();

            // Pushes the saved preview volume so a newly supplied player starts at it.
            MusicPlayer.Volume = Volume;
        }
    }

    #endregion

    #region Statics

    /// <summary>
    /// Keyed by IsPlaying: playing shows the pause icon, stopped or paused shows play. One set per
    /// controller: an icon element can have only one parent.
    /// </summary>
    private readonly Dictionary<bool, IconElement> Icons = new()
    {
        { false, new HugeIconsWPF.HugeIcon(HugeIconsWPF.HugeIconSymbol.PlayIcon) },
        { true, new HugeIconsWPF.HugeIcon(HugeIconsWPF.HugeIconSymbol.PauseIcon) },
    };

    #endregion

    public event PropertyChangedEventHandler PropertyChanged;
    protected void NotifyPropertyChanged(string propertyName)
    {
        if (PropertyChanged != null)
            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// Both keys are always present, so this lookup cannot miss.
    /// </summary>
    public IconElement PlayPauseIcon => Icons[IsPlaying];

    public bool IsPlaying
    {
        get
        {
            if (MusicPlayer == null)
                return false;
            // Paused and Stopped both count as not playing.
            return MusicPlayer.PlaybackState == PlaybackState.Playing;
        }
    }

    public bool IgnoreSeconds { get; set; }

    private void Slider1_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
        // Holds the slider still against the per-frame updates while it is pressed.
        IgnoreSeconds = true;
    }

    private void Slider1_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
        if (MusicPlayer != null)
        {
            // Seeks to the slider position in seconds, then lets the frame updates resume.
            MusicPlayer.JumpToSecond(second_slider.Value);
        }
        IgnoreSeconds = false;
    }

    internal void PlayPause()
    {
        if (MusicPlayer == null)
            return;

        // Any state other than Playing, Stopped included, leads to Play.
        if (MusicPlayer.PlaybackState == PlaybackState.Playing)
            MusicPlayer.Pause();
        else
            MusicPlayer.Play();

        NotifyPropertyChanged(nameof(PlayPauseIcon));
        InvokeSetPlayPauseIconAction();
    }

    private void InvokeSetPlayPauseIconAction()
    {
    }
    public float Volume
    {
        // Read from settings rather than the player, so the value survives the player being
        // swapped or missing.
        get => Settings.Instance.PreviewVolume;
        set
        {
            Settings.Instance.PreviewVolume = value;
            if (MusicPlayer != null)
                MusicPlayer.Volume = value;
        }
    }
}
