/*
 * Playback bar for an MP3Player that the host supplies as a getter through Set and that is read
 * afresh on every access. Position reaches second_slider either when the host calls UpdateUI or,
 * after SetSelfUpdate(true), from the render loop at most every 500 ms; the render path skips
 * updates while the user drags or presses the slider. Volume changes go to the player and are
 * copied from the saved settings into the other live controllers through a static list that
 * follows Loaded and Unloaded. The controls fade out 3.5 s after the pointer leaves them and fade
 * back in when it returns.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using HugeIconsWPF;
using ELRIBEX.Components.Animations;
using ELRIBEX.Components.Data;
using ELRIBEX.Components.Scripts;
using Wpf.Ui;
using Wpf.Ui.Appearance;

namespace ELRIBEX.Views.CustomControls.SyncedLyric
{
    public partial class MusicPlayerController : UserControl, INotifyPropertyChanged
    {
        #region Static Fields and Dictionaries
        /// <summary>
        /// Every controller that finishes construction outside design mode is added here, removed
        /// on Unloaded and added again on Loaded; volume changes are pushed to the others through
        /// this list.
        /// </summary>
        static readonly List<MusicPlayerController> _musicPlayerControllers = [];
        
        /// <summary>
        /// Keyed by IsPlaying, so each state has exactly one icon instance per controller, since an
        /// element can have only one parent.
        /// </summary>
        readonly Dictionary<bool, Wpf.Ui.Controls.IconElement> _playPauseIcons = 
        new() {
            { false, new HugeIcon(HugeIconSymbol.AudioLinesIcon, 14, false) },
            { true, new HugeIcon(HugeIconSymbol.PauseIcon, 14, false) }
        };
        
        /// <summary>
        /// Only these four symbols are produced by UpdateVolumeIcon, so every lookup in it finds a
        /// key. Each controller holds its own instances, since an element can have only one parent.
        /// </summary>
        readonly Dictionary<Wpf.Ui.Controls.SymbolRegular, Wpf.Ui.Controls.IconElement> _volumeIcons = new() {
            { Wpf.Ui.Controls.SymbolRegular.SpeakerOff24, new HugeIcon(HugeIconSymbol.VolumeOffIcon, 14, false) },
            { Wpf.Ui.Controls.SymbolRegular.SpeakerMute24, new HugeIcon(HugeIconSymbol.VolumeMute01Icon, 14, false) },
            { Wpf.Ui.Controls.SymbolRegular.Speaker124, new HugeIcon(HugeIconSymbol.VolumeLowIcon, 14, false) },
            { Wpf.Ui.Controls.SymbolRegular.Speaker224, new HugeIcon(HugeIconSymbol.VolumeHighIcon, 14, false) }
        };
        #endregion

        #region Fields
        // Reference to MP3Player instead of storing its own instance
        private Func<MP3Player> _getPlayerFunc;

        // Timers
        private DispatcherTimer _fadeTimer;

        private bool _isMouseOver = false;

        // Constants
        private const int FADE_OUT_WAIT_TIME_MS = 3500;
        private const int FADE_DURATION_MS = 220;
        private const int UI_UPDATE_INTERVAL_MS = 100;
        #endregion

        #region Properties

        /// <summary>
        /// The getter is invoked on each use, so a different player it returns later is picked up
        /// without calling Set again; the value is null until Set is called.
        /// </summary>
        private MP3Player MusicPlayer => _getPlayerFunc?.Invoke();
        public Wpf.Ui.Controls.IconElement PlayPauseIcon
        {
            // Returns the pause icon while playing and the audio-lines icon otherwise, including
            // when there is no player. Raising PropertyChanged for this name makes bindings fetch
            // the icon again.
            get { return _playPauseIcons[IsPlaying]; }
        }

        public bool IsPlaying => MusicPlayer?.PlaybackState == NAudio.Wave.PlaybackState.Playing;
        #endregion

        #region Constructor and Initialization

        public MusicPlayerController()
        {
            InitializeComponent();

            // Skip initialization if in design mode
            if (DesignerProperties.GetIsInDesignMode(this))
                return;

            // Initialize timers
            InitializeTimers();

            // Register event handlers
            RegisterEventHandlers();

            // Only real instances join the shared volume list, because design-time instances
            // return above.
            _musicPlayerControllers.Add(this);
        }

        /// <summary>
        /// Each call with true adds one more Rendering subscription, so calls should alternate.
        /// OnUnloaded removes one subscription, and OnLoaded does not add it back.
        /// </summary>
        public void SetSelfUpdate(bool selfUpdating)
        {
            if (selfUpdating)
            {
                CompositionTarget.Rendering += CompositionTarget_Rendering;
            }
            else
            {
                CompositionTarget.Rendering -= CompositionTarget_Rendering;
            }
        }
        /// <summary>
        /// Starts at MinValue, so the first frame during playback always updates.
        /// </summary>
        DateTime lastUpdate = DateTime.MinValue;
        void CompositionTarget_Rendering(object sender, EventArgs e)
        {
            if (MusicPlayer is null or { PlaybackState: not NAudio.Wave.PlaybackState.Playing })

                return;

            var now = DateTime.Now;

            // Rendering fires about once per frame, and this check keeps slider updates to roughly
            // two per second.
            if ((now - lastUpdate).TotalMilliseconds < 500) // limit thread absorbion
                return;

            lastUpdate = now;

            var player = MusicPlayer;
            // Skipped during a drag or a press so the thumb is not pulled away from the pointer.
            if (player is null || _userIsInteractingWithSlider)
                return;
            UpdateUI(player.GetCurrentTime().TotalSeconds);
        }
        
        void InitializeTimers()
        {
            // Initialize fade timer
            _fadeTimer = new DispatcherTimer();
            // Acts as a delay rather than a repeat: it fires once after the pointer leaves, and
            // FadeTimer_Tick stops it.
            _fadeTimer.Interval = TimeSpan.FromMilliseconds(FADE_OUT_WAIT_TIME_MS);
            _fadeTimer.Tick += FadeTimer_Tick;
        }
        
        void RegisterEventHandlers()
        {
            // MouseEnter and MouseLeave do not bubble, so each descendant present at this point
            // gets its own handlers.
            foreach (UIElement element in fadeGrid.GetChildrenOfTypeRecursive<UIElement>())
            {
                element.MouseEnter += MusicPlayerController_MouseEnter;
                element.MouseLeave += MusicPlayerController_MouseLeave;
            }
            fadeGrid.MouseEnter += MusicPlayerController_MouseEnter;
            fadeGrid.MouseLeave += MusicPlayerController_MouseLeave;

            ApplicationThemeManager.Changed += Theme_Changed;

            Loaded += OnLoaded;
            Unloaded += OnUnloaded;

            // Passing true delivers the drag events even after the slider's thumb has marked them
            // handled.
            second_slider.AddHandler(Thumb.DragStartedEvent, new DragStartedEventHandler(SliderThumb_DragStarted), true);
            second_slider.AddHandler(Thumb.DragCompletedEvent, new DragCompletedEventHandler(SliderThumb_DragCompleted), true);

            // Optional: click-jump on track
            second_slider.PreviewMouseLeftButtonDown += (s, e) =>
            {
                if (!_userIsInteractingWithSlider)
                {
                    _userIsInteractingWithSlider = true;
                }
            };

            // Every left release, including the end of a thumb drag, seeks the player to the
            // position under the pointer. The slider is set directly, and the flag is cleared only
            // afterwards.
            second_slider.PreviewMouseLeftButtonUp += (s, e) =>
            {
                if (MusicPlayer is not null)
                {
                    var val = GetSliderValueFromMouse(second_slider, e);
                    MusicPlayer.JumpToSecond(val);
                    second_slider.Value = val;
                }
                _userIsInteractingWithSlider = false;
            };
        }
        
        /// <summary>
        /// Maps the pointer's x position to a slider value, and pointers beyond either end clamp to
        /// that end. For example, width 200, x 50, minimum 0 and maximum 180 give ratio 0.25 and
        /// value 45, or 135 when the direction is reversed.
        /// </summary>
        static double GetSliderValueFromMouse(Slider slider, MouseEventArgs e)
        {
            // A slider with no layout width yet keeps its current value, which also avoids
            // dividing by zero.
            if (slider.ActualWidth <= 0)
                return slider.Value;

            var pos = e.GetPosition(slider);
            double ratio = pos.X / slider.ActualWidth;

            ratio = Math.Max(0.0, Math.Min(1.0, ratio));

            if (slider.IsDirectionReversed)
                ratio = 1 - ratio;

            return slider.Minimum + ratio * (slider.Maximum - slider.Minimum);
        }
        
        void SliderThumb_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            _userIsInteractingWithSlider = false;
        }
        
        void SliderThumb_DragStarted(object sender, DragStartedEventArgs e)
        {
            _userIsInteractingWithSlider = true;
        }

        void OnLoaded(object sender, RoutedEventArgs e)
        {
            // OnUnloaded drops the timer, so a control that is shown again needs a new timer for
            // the fade to work.
            if (_fadeTimer is null)
                InitializeTimers();

            if (!_musicPlayerControllers.Contains(this))
                _musicPlayerControllers.Add(this);

            // Removing first keeps a single subscription, since the constructor has already added
            // one.
            ApplicationThemeManager.Changed -= Theme_Changed;
            ApplicationThemeManager.Changed += Theme_Changed;
        }

        void OnUnloaded(object sender, RoutedEventArgs e)
        {
            if (_fadeTimer is not null)
            {
                _fadeTimer.Tick -= FadeTimer_Tick;
                _fadeTimer.Stop();
                _fadeTimer = null;
            }

            // Clean up rendering event
            CompositionTarget.Rendering -= CompositionTarget_Rendering;

            // Unregister theme change handler
            ApplicationThemeManager.Changed -= Theme_Changed;

            _musicPlayerControllers.Remove(this);
        }

        public void Set(Func<MP3Player> getPlayerFunc)
        {
            _getPlayerFunc = getPlayerFunc;

            // Slider range and starting volume are taken only here, so a player with a different
            // length needs another call to Set.
            if (MusicPlayer != null)
            {
                var second = MusicPlayer.GetTotalSeconds();
                second_slider.Maximum = second;
                volumeSlider.Value = ELRIBEX.Components.Data.Settings.Instance.PreviewVolume;
                // Assigned directly because setting the slider to the value it already holds
                // raises no ValueChanged.
                MusicPlayer.Volume = (float)volumeSlider.Value;
            }
        }

        public void Play()
        {
            if (MusicPlayer == null) return;
            MusicPlayer.Play();
            NotifyPropertyChanged(nameof(PlayPauseIcon));
            // When the saved value differs from the slider, setting it reapplies that volume to
            // the player through Slider_ValueChanged.
            volumeSlider.Value = ELRIBEX.Components.Data.Settings.Instance.PreviewVolume;
        }

        public void Pause()
        {
            if (MusicPlayer == null) return;
            MusicPlayer.Pause();
            NotifyPropertyChanged(nameof(PlayPauseIcon));
        }

        /// <summary>
        /// The stored value is what UpdateVolumeSlider copies into the other controllers, so they
        /// follow only saved changes.
        /// </summary>
        public void SaveVolume()
        {
            ELRIBEX.Components.Data.Settings.Instance.PreviewVolume = (float)volumeSlider.Value;
            ELRIBEX.Components.Data.Settings.Instance.Save();
        }
        public double GetSliderValue()
        {
            return second_slider.Value;
        }
        /// <summary>
        /// Each other controller then raises its own ValueChanged and calls back here. The chain
        /// ends because setting a slider to the value it already has raises nothing.
        /// </summary>
        public void UpdateVolumeForAllActivePlayers()
        {
            foreach (var controller in _musicPlayerControllers)
            {
                if (controller != this)
                {
                    controller.UpdateVolumeSlider();
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        void UpdateVolumeSlider()
        {
            volumeSlider.Value = ELRIBEX.Components.Data.Settings.Instance.PreviewVolume;
        }
        static int UpdateDelay = 1000;
        #endregion

        #region UI Updates and Time Display
        public void UpdateUI(double second)
        {
            // Ensure this method always runs on the UI thread.
            if (!Dispatcher.CheckAccess())
            {
                // Invoke blocks the calling thread until the UI thread has run the update.
                Dispatcher.Invoke(() => UpdateUI(second));
                return;
            }

            // Raised on every position update, so the icon also follows playback changes made
            // outside these buttons.
            NotifyPropertyChanged(nameof(PlayPauseIcon));

            second_slider.Value = second;
        }

        #endregion

        #region Event Handlers - Player Controls
        /// <summary>
        /// Hours appear only from one hour up: 3725 seconds gives 1:02:05, and 65 seconds gives
        /// 1:05.
        /// </summary>
        string FormatTime(TimeSpan time)
        {
            if (time.TotalHours >= 1)
            {
                return $"{(int)time.TotalHours}:{time.Minutes:D2}:{time.Seconds:D2}";
            }
            else
            {
                return $"{time.Minutes}:{time.Seconds:D2}";
            }
        }

        private void UpdateVolumeIcon(double volume)
        {
            // Above 70 maps to the high icon, above 30 to the low icon, any other positive value
            // to the off icon, and zero or less to the mute icon. For example, 50 picks
            // Speaker124.
            Wpf.Ui.Controls.SymbolRegular icon =
                volume > 70 ? Wpf.Ui.Controls.SymbolRegular.Speaker224 :
                volume > 30 ? Wpf.Ui.Controls.SymbolRegular.Speaker124 :
                volume > 0 ? Wpf.Ui.Controls.SymbolRegular.SpeakerOff24 :
                Wpf.Ui.Controls.SymbolRegular.SpeakerMute24;

            if (VolumeButton != null)
            {
                VolumeButton.Icon = _volumeIcons[icon];
            }
        }

        void FadeTimer_Tick(object sender, EventArgs e)
        {
            // Stopping after the first tick means the fade-out runs once per pointer exit.
            FadeAnimation.FadeOut(fadeGrid, FADE_DURATION_MS);
            _fadeTimer.Stop();
        }

        void MusicPlayerController_MouseEnter(object sender, MouseEventArgs e)
        {
            // The flag ignores the repeated MouseEnter events raised as the pointer moves between
            // children.
            if (!_isMouseOver)
            {
                _isMouseOver = true;
                _fadeTimer?.Stop();
                if (fadeGrid.Visibility != Visibility.Visible)
                    FadeAnimation.FadeIn(fadeGrid, FADE_DURATION_MS);
            }
        }

        void MusicPlayerController_MouseLeave(object sender, MouseEventArgs e)
        {
            // Leaving a child onto the grid itself keeps the pointer inside the controls.
            if (fadeGrid.IsMouseOver)
                return;
            _isMouseOver = false;
            _fadeTimer?.Start();
        }

        void PlayPause(object sender, RoutedEventArgs e)
        {
            if (MusicPlayer == null) return;

            if (MusicPlayer.PlaybackState == NAudio.Wave.PlaybackState.Playing)
            {
                MusicPlayer.Pause();
            }
            else
            {
                MusicPlayer.Play();
            }
            NotifyPropertyChanged(nameof(PlayPauseIcon));
        }

        void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The same unscaled value is given to the player and used for the icon thresholds.
            float newVolume = (float)volumeSlider.Value;

            UpdateVolumeIcon(newVolume);

            if (MusicPlayer is not null)
            {
                MusicPlayer.Volume = newVolume;
            }

            UpdateVolumeForAllActivePlayers();
        }

        void VolumeVisible(object sender, RoutedEventArgs e)
        {
            // Each click flips the volume border between shown and collapsed.
            volumeBorder.Visibility = volumeBorder.Visibility == Visibility.Visible
            ? Visibility.Collapsed
            : Visibility.Visible;
        }
        #endregion
        #region Event Handlers - UI Interaction

        void Slider1_MouseDown(object sender, MouseButtonEventArgs e)
        {
        }

        void Slider1_MouseUp(object sender, MouseButtonEventArgs e)
        {
        }
        #endregion

        #region Event Handlers - System
        void Theme_Changed(ApplicationTheme currentTheme, System.Windows.Media.Color systemAccent)
        {

        }
        // Destructor to ensure event unsubscription
        ~MusicPlayerController()
        {
            ApplicationThemeManager.Changed -= Theme_Changed;
        }
        #endregion
        /// <summary>
        /// Set by thumb drags and track presses, and cleared when a drag completes or the button is
        /// released. While it is true, the render path does not move the slider.
        /// </summary>
        private bool _userIsInteractingWithSlider;
    }
}
