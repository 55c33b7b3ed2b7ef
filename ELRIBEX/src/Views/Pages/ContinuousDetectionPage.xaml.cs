/*
 * Runs the page for a continuous recognition session held by the shared
 * ContinuousRecognitionService instance: entering the page starts the service and leaving it stops
 * it. Service events (result, start, end, error, stop) come back through Dispatcher.Invoke and
 * move the page between RecognitionState values. UpdateState draws each state, and UpdateUI fills
 * the song card. While a session is shown, two DispatcherTimers run: a 100 ms one counts down to
 * the next attempt and picks the idle state, and a one-second one refreshes the request count. The
 * _isRecognizing flag stops the countdown from overwriting an attempt in progress, and _isLeaving
 * tells OnStopped whether to return to the main menu.
 */
using ELRIBEX.Components;
using ELRIBEX.Components.ContinuousRecognition;
using ELRIBEX.Components.Helpers;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Wpf.Ui.Controls;

namespace ELRIBEX.Views.Pages
{
    public partial class ContinuousDetectionPage : Page, Components.Interfaces.INavigationPage, Components.Interfaces.INavigationAware
    {
        /// <summary>
        /// Shared instance taken in the constructor; each member that reads it first checks it for
        /// null.
        /// </summary>
        private ContinuousRecognitionService _service;
        /// <summary>
        /// Song last reported by the service, or taken from it on entry. Open and Add-to-History
        /// act on it, and LoadMusicImage compares against it to drop images that arrive late.
        /// </summary>
        private JadShazamAPI.Components.New.NewMusic _currentMusic;
        private DispatcherTimer _countdownTimer;
        private DispatcherTimer _rateLimitUpdateTimer;
        /// <summary>
        /// Fallback start time for the countdown, used only when the service has no LastAttemptUtc;
        /// it is set on start and on every result.
        /// </summary>
        private DateTime _lastRecognitionTime;
        /// <summary>
        /// True from the Recognizing state until a result, an end, an error or the Error state
        /// clears it; while it is true, the countdown tick leaves the state display alone.
        /// </summary>
        private bool _isRecognizing = false;
        /// <summary>
        /// Requests in the service's rolling minute, read on every display update.
        /// </summary>
        private int _requestCount = 0;
        /// <summary>
        /// Set while the page itself stops the service because the user navigates away, so
        /// OnStopped does not navigate to the main menu in the middle of that navigation.
        /// </summary>
        private bool _isLeaving;
        
        /// <summary>
        /// Display states, chosen by the service events and by the countdown tick; UpdateState
        /// turns each into an icon, status text, state text and indicator colour.
        /// </summary>
        private enum RecognitionState
        {
            CheckingVolume,
            VolumeToolLow,
            WaitingForNextAttempt,
            Recognizing,
            MusicFound,
            NoMusicFound,
            RateLimited,
            Error
        }

        public ContinuousDetectionPage()
        {
            InitializeComponent();

            _service = ContinuousRecognitionService.Instance;

            // Subscribe to service events
            Subscribe();

            // Initialize countdown timer (updates every 100ms)
            _countdownTimer = new DispatcherTimer
            {
                Interval = TimeSpan.FromMilliseconds(100)
            };
            // Both timers are created stopped. OnNavigatedTo starts them only once the service is
            // running, and leaving the page or a stop halts them.
            _countdownTimer.Tick += CountdownTimer_Tick;

            // Initialize rate limit update timer (updates every second)
            _rateLimitUpdateTimer = new DispatcherTimer
            {
                Interval = TimeSpan.FromSeconds(1)
            };
            _rateLimitUpdateTimer.Tick += RateLimitUpdateTimer_Tick;

            // Shows the listening placeholders and the default image until a song arrives.
            UpdateUI(null);
            UpdateSettingsDisplay();
        }

        /// <summary>
        /// Starting the service resets _lastRecognitionTime so the first countdown runs a full
        /// interval. The second check is not an else, so it also runs right after Start and starts
        /// both timers.
        /// </summary>
        /// <summary>
        /// Attaches the handlers once; called again on every visit because leaving the page
        /// removes them.
        /// </summary>
        private void Subscribe()
        {
            if (_service == null)
                return;
            // Removing first makes repeat calls harmless: removing a handler that is not attached
            // does nothing, so the constructor and each visit can both call this without any
            // handler running twice.
            Unsubscribe();
            _service.OnMusicRecognized += OnMusicRecognized;
            _service.OnStopped += OnStopped;
            _service.OnError += OnError;
            _service.OnRecognitionStarted += OnRecognitionStarted;
            _service.OnRecognitionEnded += OnRecognitionEnded;
        }

        private void Unsubscribe()
        {
            if (_service == null)
                return;
            _service.OnMusicRecognized -= OnMusicRecognized;
            _service.OnStopped -= OnStopped;
            _service.OnError -= OnError;
            _service.OnRecognitionStarted -= OnRecognitionStarted;
            _service.OnRecognitionEnded -= OnRecognitionEnded;
        }

        public void OnNavigatedTo()
        {
            // Cleared on every visit, so a later stop from the Stop button or the floating window
            // takes the user back to the main menu.
            _isLeaving = false;
            // Handlers are attached before Start, so events raised as the session begins reach the
            // page.
            Subscribe();

            // Start the continuous recognition service if not already running
            if (_service != null && !_service.IsRunning)
            {
                _service.Start();
                _lastRecognitionTime = DateTime.UtcNow;
            }

            // If already running, display current state
            if (_service != null && _service.IsRunning)
            {
                _currentMusic = _service.CurrentMusic;
                UpdateUI(_currentMusic);
                // Starts from CheckingVolume. The first countdown tick, 100 ms later, replaces it
                // with the waiting, rate-limit or volume state, unless an attempt is under way.
                UpdateState(RecognitionState.CheckingVolume);
                _countdownTimer?.Start();
                _rateLimitUpdateTimer?.Start();
            }
        }

        /// <summary>
        /// Handlers are removed here and attached again by OnNavigatedTo when the user comes back.
        /// </summary>
        public void OnNavigatedFrom()
        {
            // Stop countdown timers
            _countdownTimer?.Stop();
            _rateLimitUpdateTimer?.Stop();

            // Stop the continuous recognition service
            _isLeaving = true;
            if (_service != null && _service.IsRunning)
            {
                _service.Stop();
            }

            // Unsubscribe from events
            Unsubscribe();
        }

        /// <summary>
        /// Stops the session ahead of navigation and never blocks it. OnNavigatedFrom then skips
        /// its own Stop call while IsRunning is false and only removes the handlers.
        /// </summary>
        public bool CanNavigateAway()
        {
            // Always allow navigation, but stop the service first
            _isLeaving = true;
            if (_service != null && _service.IsRunning)
            {
                _service.Stop();
            }
            return true;
        }

        private void OnMusicRecognized(JadShazamAPI.Components.New.NewMusic music)
        {
            // The update is marshalled onto the page's dispatcher because it touches controls;
            // Invoke blocks the raising thread until the update is done.
            Dispatcher.Invoke(() =>
            {
                _currentMusic = music;
                if (_currentMusic != null)
                {
                    // Stamps the local time of the result on the object itself, which Open and
                    // Add-to-History later pass on.
                    _currentMusic.FoundDate = DateTime.Now;
                }
                _lastRecognitionTime = DateTime.UtcNow;
                // If OnRecognitionEnded follows for the same attempt, it finds this flag cleared
                // and returns early, so this result's state stays shown.
                _isRecognizing = false;

                // A result without an Id counts as no match, and the card goes back to the
                // placeholders.
                if (music != null && !string.IsNullOrEmpty(music.Id))
                {
                    UpdateUI(music);
                    UpdateState(RecognitionState.MusicFound);
                    _requestCount++; // Track request
                }
                else
                {
                    UpdateUI(null);
                    UpdateState(RecognitionState.NoMusicFound);
                    _requestCount++; // Track request even when no music found
                }

                // Update rate limit display
                UpdateRateLimitDisplay();
            });
        }

        private void OnStopped()
        {
            Dispatcher.Invoke(() =>
            {
                _countdownTimer?.Stop();
                _rateLimitUpdateTimer?.Stop();

                StatusText.Text = Lepo.i18n.Translator.String("continuousDetection.state.stopped");
                StateText.Text = Lepo.i18n.Translator.String("continuousDetection.state.stopped.detail");
                // The Error state starts a red animation on the current brush. The gray brush
                // assigned just after replaces that brush, so the dot settles on gray with the
                // pulse hidden.
                UpdateState(RecognitionState.Error);
                UpdateUI(null);
                
                // Update status indicator
                StatusIndicator.Fill = new SolidColorBrush(Color.FromRgb(158, 158, 158)); // Gray
                StatusPulse.Visibility = Visibility.Collapsed;

                // Only a stop that did not come from leaving the page (Stop button, floating
                // window) goes back to the main menu.
                if (!_isLeaving)
                    MainWindowNew.Instance?.Navigate.MainMenu();
            });
        }

        private void OnRecognitionStarted()
        {
            // Entering Recognizing sets _isRecognizing and shows the image overlay until a result,
            // an end or an error hides it.
            Dispatcher.Invoke(() => UpdateState(RecognitionState.Recognizing));
        }

        /// <summary>
        /// Ends the Recognizing state of an attempt that raised nothing else: no match, or the
        /// song already shown.
        /// </summary>
        private void OnRecognitionEnded(bool found)
        {
            Dispatcher.Invoke(() =>
            {
                // Returns early when OnMusicRecognized or OnError has already closed the attempt,
                // so their state is not replaced.
                if (!_isRecognizing)
                    return;
                _isRecognizing = false;
                UpdateState(found ? RecognitionState.MusicFound : RecognitionState.NoMusicFound);
            });
        }

        private void OnError(string error)
        {
            Dispatcher.Invoke(() =>
            {
                // The service's message replaces the default error texts; the Error case also
                // hides the image overlay.
                UpdateState(RecognitionState.Error, error);
                _isRecognizing = false;
            });
        }

        private void UpdateState(RecognitionState state, string customMessage = null)
        {
            // These defaults apply to states that set no colour of their own, so CheckingVolume
            // and WaitingForNextAttempt animate to this green.
            SymbolRegular icon = SymbolRegular.Circle24;
            string statusMessage = "";
            Color statusColor = Color.FromRgb(76, 175, 80);

            switch (state)
            {
                case RecognitionState.CheckingVolume:
                    icon = SymbolRegular.Ear24;
                    statusMessage = "Checking audio levels...";
                    StateText.Text = Lepo.i18n.Translator.String("continuousDetection.state.monitoring");
                    break;

                case RecognitionState.VolumeToolLow:
                    icon = SymbolRegular.SpeakerOff24;
                    statusMessage = "Volume too low - waiting for audio...";
                    StateText.Text = Lepo.i18n.Translator.String("continuousDetection.state.belowThreshold");
                    statusColor = Color.FromRgb(255, 152, 0);
                    break;

                case RecognitionState.WaitingForNextAttempt:
                    icon = SymbolRegular.Clock24;
                    statusMessage = "Waiting for next recognition cycle...";
                    StateText.Text = Lepo.i18n.Translator.String("continuousDetection.state.nextAttempt");
                    break;

                case RecognitionState.Recognizing:
                    icon = SymbolRegular.Search24;
                    statusMessage = "Recognizing music...";
                    StateText.Text = Lepo.i18n.Translator.String("continuousDetection.state.analyzing");
                    statusColor = Color.FromRgb(33, 150, 243);
                    // The only place the flag turns true; from here the countdown tick stops
                    // changing the state until the attempt ends.
                    _isRecognizing = true;
                    ImageLoadingOverlay.Visibility = Visibility.Visible;
                    break;

                case RecognitionState.MusicFound:
                    icon = SymbolRegular.Checkmark24;
                    statusMessage = "Music recognized successfully!";
                    StateText.Text = Lepo.i18n.Translator.String("continuousDetection.state.identified");
                    statusColor = Color.FromRgb(76, 175, 80);
                    ImageLoadingOverlay.Visibility = Visibility.Collapsed;
                    break;

                case RecognitionState.NoMusicFound:
                    icon = SymbolRegular.Warning24;
                    statusMessage = "No music detected";
                    StateText.Text = Lepo.i18n.Translator.String("continuousDetection.state.unableToIdentify");
                    statusColor = Color.FromRgb(255, 152, 0);
                    ImageLoadingOverlay.Visibility = Visibility.Collapsed;
                    break;

                case RecognitionState.RateLimited:
                    icon = SymbolRegular.HourglassHalf24;
                    statusMessage = "Rate limit reached - waiting...";
                    StateText.Text = Lepo.i18n.Translator.String("continuousDetection.state.rateLimit");
                    statusColor = Color.FromRgb(244, 67, 54);
                    break;

                case RecognitionState.Error:
                    icon = SymbolRegular.ErrorCircle24;
                    // customMessage is read only by this case; every other state ignores it.
                    statusMessage = customMessage ?? "An error occurred";
                    StateText.Text = customMessage ?? "Recognition error occurred";
                    statusColor = Color.FromRgb(244, 67, 54);
                    _isRecognizing = false;
                    ImageLoadingOverlay.Visibility = Visibility.Collapsed;
                    break;
            }

            // Update icon and status text
            RecognitionStatusIcon.Symbol = icon;
            RecognitionStatusText.Text = statusMessage;

            // Animate status indicator color change
            var animation = new ColorAnimation
            {
                To = statusColor,
                Duration = TimeSpan.FromMilliseconds(300),
                EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut }
            };

            // Animates whatever brush Fill holds at this moment, over 300 ms from its current
            // colour, so a brush assigned to Fill later replaces the animated one.
            StatusIndicator.Fill.BeginAnimation(SolidColorBrush.ColorProperty, animation);
        }

        private void UpdateUI(JadShazamAPI.Components.New.NewMusic music)
        {
            // Null means no song: the card shows placeholders, hides the album line, disables both
            // buttons and shows the low quality default image.
            if (music == null)
            {
                MusicTitleText.Text = Lepo.i18n.Translator.String("toolbox.listening");
                MusicArtistText.Text = Lepo.i18n.Translator.String("toolbox.waitingForRecognition");
                MusicAlbumText.Text = "";
                MusicAlbumText.Visibility = Visibility.Collapsed;
                OpenButton.IsEnabled = false;
                AddToHistoryButton.IsEnabled = false;

                // The default image is set only when one is returned; otherwise the previous
                // picture stays.
                BitmapImage bitmap = DefaultImage1.GetLowQ();
                if (bitmap != null)
                {
                    MusicImage.Source = bitmap;
                }
                return;
            }

            // Update text
            MusicTitleText.Text = music.Title ?? "Unknown";
            MusicArtistText.Text = music.ArtistText ?? "Unknown Artist";

            // Update album
            if (!string.IsNullOrEmpty(music.Album?.Name))
            {
                string albumText = music.Album.Name;
                if (!string.IsNullOrEmpty(music.ReleaseYear))
                {
                    albumText += " • " + music.ReleaseYear;
                }
                MusicAlbumText.Text = albumText;
                MusicAlbumText.Visibility = Visibility.Visible;
            }
            else
            {
                MusicAlbumText.Visibility = Visibility.Collapsed;
            }

            // Update button states
            OpenButton.IsEnabled = true;
            AddToHistoryButton.IsEnabled = true;

            // Load image
            LoadMusicImage(music);
        }

        private void LoadMusicImage(JadShazamAPI.Components.New.NewMusic music)
        {
            // Each of the three failure paths (no ImageUrl, no converted URL, no bitmap loaded)
            // falls back to the low quality default.
            if (string.IsNullOrEmpty(music.ImageUrl))
            {
                BitmapImage defaultBitmap = DefaultImage1.GetLowQ();
                if (defaultBitmap != null)
                {
                    MusicImage.Source = defaultBitmap;
                }
                return;
            }

            // Asks for the size-100 variant; an empty answer is handled like a missing URL.
            string imageUrl = ImageSizeConverter.GetImageUrl(music, 100);
            if (string.IsNullOrEmpty(imageUrl))
            {
                BitmapImage defaultBitmap = DefaultImage1.GetLowQ();
                if (defaultBitmap != null)
                {
                    MusicImage.Source = defaultBitmap;
                }
                return;
            }

            // The callback runs once loading finishes, possibly after another song has arrived. A
            // bitmap is shown only if the card still holds a song with the same Id, so a slow
            // download for an earlier song cannot replace the current picture. A failed load sets
            // the default image without that check.
            BitmapGetter.FromUrl(imageUrl, (bitmap) =>
            {
                if (bitmap != null && _currentMusic?.Id == music.Id)
                {
                    MusicImage.Source = bitmap;
                }
                else if (bitmap == null)
                {
                    BitmapImage defaultBitmap = DefaultImage1.GetLowQ();
                    if (defaultBitmap != null)
                    {
                        MusicImage.Source = defaultBitmap;
                    }
                }
            });
        }

        private void UpdateSettingsDisplay()
        {
            if (_service == null) return;

        }

        private void CountdownTimer_Tick(object sender, EventArgs e)
        {
            // The timer stops itself once the session is no longer running, whatever stopped it.
            if (_service == null || !_service.IsRunning)
            {
                _countdownTimer?.Stop();
                return;
            }

            // Calculate time until next recognition
            DateTime now = DateTime.UtcNow;
            // The service waits from the start of its last attempt, so the countdown does too.
            TimeSpan timeSinceLastRecognition = now - (_service.LastAttemptUtc ?? _lastRecognitionTime);
            // Example: with a 10000 ms minimum and the last attempt 7300 ms ago, 2700 ms remain
            // and Ceiling(2.7) shows "3s". With 300 ms left it shows "1s" and "1 second". It reads
            // "0s" only once the time is reached.
            int timeUntilNextMs = _service.MinTimeBetweenAttemptsMs - (int)timeSinceLastRecognition.TotalMilliseconds;

            if (timeUntilNextMs > 0)
            {
                // Countdown to next recognition
                int secondsLeft = (int)Math.Ceiling(timeUntilNextMs / 1000.0);
                CountdownText.Text = $"{secondsLeft}s";
                NextRecognitionText.Text = $"Next recognition attempt in {secondsLeft} second{(secondsLeft != 1 ? "s" : "")}";

                if (!_isRecognizing)
                {
                    UpdateState(RecognitionState.WaitingForNextAttempt);
                }
            }
            else
            {
                // Ready to check volume and potentially recognize
                CountdownText.Text = "0s";
                NextRecognitionText.Text = Lepo.i18n.Translator.String("continuousDetection.cycle.starting");

                if (!_isRecognizing)
                {
                    // Order matters: a full request window wins over low volume, and only when
                    // neither holds does the page show CheckingVolume.
                    UpdateState(_service.RequestsInLastMinute >= _service.MaxRequestsPerMinute ? RecognitionState.RateLimited
                        : _service.IsVolumeLow ? RecognitionState.VolumeToolLow : RecognitionState.CheckingVolume);
                }
            }
        }

        private void RateLimitUpdateTimer_Tick(object sender, EventArgs e)
        {
            // Just to keep the UI updated
            UpdateRateLimitDisplay();
        }

        /// <summary>
        /// Shows the service's count against its limit of 4. It turns orange at 3 and red at 4.
        /// </summary>
        private void UpdateRateLimitDisplay()
        {
            // The count is read from the service on each call, so any value the page counted
            // itself is replaced here.
            if (_service == null) return;

            // The service's own rolling window of requests (the count it limits)
            _requestCount = _service.RequestsInLastMinute;

            RateLimitText.Text = $"{_requestCount}/{_service.MaxRequestsPerMinute}";

            // Change color if rate limit is approaching
            if (_requestCount >= _service.MaxRequestsPerMinute)
            {
                RateLimitText.Foreground = new SolidColorBrush(Color.FromRgb(244, 67, 54)); // Red
            }
            else if (_requestCount >= _service.MaxRequestsPerMinute - 1)
            {
                RateLimitText.Foreground = new SolidColorBrush(Color.FromRgb(255, 152, 0)); // Orange
            }
            else
            {
                RateLimitText.Foreground = this.Foreground; // Default color
            }
        }

        private void OpenButton_Click(object sender, RoutedEventArgs e)
        {
            // Acts only when a song is on the card; UpdateUI also disables the button while there
            // is none.
            if (_currentMusic != null && MainWindowNew.Instance != null)
            {
                MainWindowNew.Instance.Navigate.MusicDetails(_currentMusic);
            }
        }

        private void AddToHistoryButton_Click(object sender, RoutedEventArgs e)
        {
            if (_currentMusic != null)
            {
                // Save to history
                var wasAllowed = JadShazamAPI.Components.New.Saves.HistorySaver.Instance.AllowSaving;
                // Saving is forced on for this one Add and the previous value restored afterwards.
                // A manual save therefore works whatever AllowSaving was, and the setting stays as
                // it was.
                JadShazamAPI.Components.New.Saves.HistorySaver.Instance.AllowSaving = true;
                JadShazamAPI.Components.New.Saves.HistorySaver.Instance.Add(_currentMusic);
                JadShazamAPI.Components.New.Saves.HistorySaver.Instance.AllowSaving = wasAllowed;

                // Shown only when a main window exists; the title is joined into the message as it
                // is.
                MainWindowNew.Instance?.ShowSnackBar(_currentMusic.Title + " has been saved to your history",
                    "Added to History", 
                    default(HugeIconsWPF.HugeIconSymbol), 3000,
                    ControlAppearance.Secondary);
            }
        }

        /// <summary>
        /// Holds the open floating panel, if any, so a second click activates it rather than
        /// opening another.
        /// </summary>
        private Windows.ContinuousRecognitionFloatingWindow _floatingWindow;

        /// <summary>
        /// Opens the small always-on-top panel of the running session (one at a time) and minimises
        /// the main window. Closing the panel stops the session, and a stopped session closes it.
        /// </summary>
        private void FloatingWindowButton_Click(object sender, RoutedEventArgs e)
        {
            if (_service == null || !_service.IsRunning)
                return;
            if (_floatingWindow != null)
            {
                _floatingWindow.Activate();
                return;
            }
            _floatingWindow = new Windows.ContinuousRecognitionFloatingWindow();
            // Clearing the field on close lets the next click create a new panel.
            _floatingWindow.Closed += (_, _) => _floatingWindow = null;
            _floatingWindow.Show();
            // The session goes on in the small panel; its Open button brings the main window back.
            if (MainWindowNew.Instance != null)
                MainWindowNew.Instance.WindowState = WindowState.Minimized;
        }

        private void StopButton_Click(object sender, RoutedEventArgs e)
        {
            if (_service != null && _service.IsRunning)
            {
                // When OnStopped follows, _isLeaving is false here, so the page returns to the
                // main menu.
                _service.Stop();
            }
        }
    }
}
