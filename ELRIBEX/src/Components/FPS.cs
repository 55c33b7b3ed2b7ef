/*
 * Provides frame-rate throttling in two forms, plus theme-aware hover colors. FPSLimiter runs an
 * action repeatedly on its own background thread, sleeping out the rest of each frame period;
 * pause and stop flags set by callers are polled by that thread. FpsHandler instead throttles an
 * externally driven event, running the action only when enough time has passed since its last run.
 * HoverManager maps hover and press states to translucent colors for the current light or dark
 * theme and caches the parsed colors and brushes. It also reference-counts theme-changed
 * subscriptions per action so they can be detached later.
 */
namespace ELRIBEX.Components
{
    /// <summary>
    /// FPSLimiter Class
    /// </summary>
    public class FPSLimiter
    {
        /// <summary>
        /// isRunning and isPaused are written from the caller's thread and polled by the worker
        /// thread between frames.
        /// </summary>
        private bool isRunning;
        private int fps;
        private Thread? thread;
        private Action? frameAction;
        private bool isPaused;

        /// <summary>
        /// LimitFps function creates an instance of FpsHandler.
        /// </summary>
        /// <param name="fps">FPS Value</param>
        /// <param name="frameAction">Frame Action</param>
        /// <returns></returns>
        public static FpsHandler LimitFps(int fps, Action frameAction) => new FpsHandler(fps, frameAction);

        /// <summary>
        /// FPSLimiter Class Constructor
        /// </summary>
        /// <param name="fps">FPS Value</param>
        /// <param name="frameAction">Frame Action</param>
        public FPSLimiter(int fps, Action frameAction)
        {
            this.fps = fps;
            this.frameAction = frameAction;
        }

        /// <summary>
        /// Start function starts the FPS Limiter.
        /// </summary>
        public void Start()
        {
            // A second Start while the worker is alive creates no new thread; it only clears the
            // pause flag.
            if (thread is not null && thread.IsAlive)
            {
                Console.WriteLine("Thread is already running.");
                Resume();
                return;
            }

            // Set the running flag to true
            isRunning = true;
            isPaused = false;

            thread = new Thread(Run);

            // Background thread, so a running limiter does not keep the process alive at exit.
            thread.IsBackground = true;

            thread.Start();
        }

        /// <summary>
        /// Stop function stops the FPS limiter.
        /// </summary>
        public void Stop()
        {
            // Clearing isRunning ends the loop after the current frame. Interrupt also wakes the
            // thread from Thread.Sleep in a frame wait or in WaitPause, where the
            // ThreadInterruptedException ends Run.
            isRunning = false;
            // Tell the thread to stop
            thread?.Interrupt();

            // Ensure the thread is completely stopped before continuing
            if (thread is not null)
            {
                // Waits in 10 ms steps until the worker has exited. After Stop returns, no frame
                // action is running and Start will create a fresh thread.
                while (thread.IsAlive)
                {
                    Thread.Sleep(10);
                }
            }
        }

        /// <summary>
        /// Puts the limiter back into the active state.
        /// </summary>
        public void Resume()
        {
            isPaused = false;
        }
        /// <summary>
        /// Puts the limiter into a paused state.
        /// </summary>
        public void Pause()
        {
            isPaused = true;
        }

        /// <summary>
        /// Runs the action once on the caller's thread, outside the frame timing, and discards any
        /// exception. It can overlap a frame running on the worker.
        /// </summary>
        public void ForceExecute()
        {
            try
            {
                frameAction?.Invoke();
            }
            catch (Exception)
            {

            }
        }
        private void Run()
        {
            // The period uses integer division: 60 fps gives 16 ms, so the real rate is about 62.
            // Above 1000 fps the period is 0 and frames run back to back. fps must be positive; 0
            // raises DivideByZeroException here on the worker thread.
            int frameTime = 1000 / fps; // Her kare için geçen süre (ms)

            while (isRunning)
            {
                try
                {
                    // A paused limiter waits here, before the frame is timed, so pause time isn't
                    // counted.
                    WaitPause();

                    // Only the remainder of the period is slept: a 5 ms frame at 16 ms sleeps 11
                    // ms, and a frame longer than the period starts the next one at once.
                    DateTime startTime = DateTime.Now;

                    // Kare işleme işlemi
                    try
                    {
                        // Action exceptions are swallowed so one bad frame doesn't end the loop,
                        // but an interrupt is let through to the outer catch.
                        frameAction?.Invoke();
                    }
                    catch (Exception ex) when (ex is not ThreadInterruptedException)
                    {

                    }

                    // Geçen süreyi hesapla
                    int elapsedTime = (int)(DateTime.Now - startTime).TotalMilliseconds;

                    // Sadece gerektiğinde bekle
                    if (elapsedTime < frameTime)
                        Thread.Sleep(frameTime - elapsedTime);
                }
                catch (ThreadInterruptedException)
                {
                    // Thread durdurulduğunda döngüden çık
                    break;
                }
            }
        }
        /// <summary>
        /// Polls every 20 ms while paused; an interrupt from Stop breaks out through Run's catch.
        /// </summary>
        private void WaitPause()
        {
            while (isPaused)
            {
                Thread.Sleep(20);
            }
        }
        /// <summary>
        /// FPSLimiter Handler
        /// </summary>
        public class FpsHandler
        {
            /// <summary>
            /// Current FPS Value
            /// </summary>
            public int FPS { get; }
            readonly private Action frameAction;
            /// <summary>
            /// Minimum gap between runs, 1000 / fps in whole milliseconds; fps 0 throws
            /// DivideByZeroException in the constructor.
            /// </summary>
            readonly private int millisecondsPerFrame;


            /// <summary>
            /// Starts at construction time, so the first run happens only after one full period.
            /// </summary>
            private DateTime lastRenderTime = DateTime.Now;

            /// <summary>
            /// Handler for FPSLimiter
            /// </summary>
            /// <param name="fps">FPS</param>
            /// <param name="frameAction">Frame Action</param>
            public FpsHandler(int fps, Action frameAction)
            {
                FPS = fps;
                this.frameAction = frameAction;
                millisecondsPerFrame = 1000 / FPS;

                // Built once here; later GetEventHandler calls return this same delegate, so
                // subscribing and unsubscribing with its results match.
                Handler = GetEventHandler();
            }

            /// <summary>
            /// ForceExecute method forces executing Frame Action
            /// </summary>
            public void ForceExecute()
            {
                frameAction?.Invoke();
            }

            readonly EventHandler? Handler;
            /// <summary>
            /// Return Customized Event Handler
            /// </summary>
            /// <returns>EventHandler</returns>
            public EventHandler GetEventHandler()
            {
                if (Handler is not null)
                    return Handler;

                // Runs the action on a tick only if at least one period has passed since the last
                // run. At 30 fps (33 ms) with ticks every 16 ms, the ticks at 16 and 32 ms are
                // skipped. The tick at 48 ms runs and becomes the new reference.
                return (s, e) =>
                {
                    DateTime currentTime = DateTime.Now;

                    if ((currentTime - lastRenderTime).TotalMilliseconds >= millisecondsPerFrame)
                    {
                        frameAction?.Invoke();
                        lastRenderTime = currentTime;
                    }
                };
            }
        }
    }
    public static class HoverManager
    {
        static bool isDarkMode =>
            Wpf.Ui.Appearance.ApplicationThemeManager.GetAppTheme() == Wpf.Ui.Appearance.ApplicationTheme.Dark;

        public static string ChangeColor(bool isOver, bool isMouseDown)
        {
            // Transparent by default, and pressing takes precedence over hovering. Dark themes use
            // white overlays, while light themes use black or light-gray ones.
            string colorKey = "#00FFFFFF";

            if (isDarkMode)
            {
                if (isMouseDown)
                    colorKey = "#08FFFFFF";
                else if (isOver)
                    colorKey = "#15FFFFFF";
            }
            else
            {
                if (isMouseDown)
                    colorKey = "#32000000";
                else if (isOver)
                    colorKey = "#32EEEEEE";
            }

            return colorKey;
        }

        /// <summary>
        /// Unread highlight: a faint white tint for the dark theme and a faint black tint for the
        /// light theme.
        /// </summary>
        static readonly System.Windows.Media.Color UnreadDark = System.Windows.Media.Color.FromArgb(30, 255, 255, 255);
        static readonly System.Windows.Media.Color UnreadLight = System.Windows.Media.Color.FromArgb(18, 0, 0, 0);

        public static System.Windows.Media.Color GetUnreadColor()
        {
            return isDarkMode ? UnreadDark : UnreadLight;
        }


        static bool Init = false;
        static Dictionary<string, System.Windows.Media.Color> colorKeys = new();
        static Dictionary<System.Windows.Media.Color, System.Windows.Media.SolidColorBrush> brushKeys = new();
        /// <summary>
        /// Parses the five strings ChangeColor can return into colors, plus one shared brush per
        /// color. GetColor indexes colorKeys directly, so any new string returned by ChangeColor
        /// must also be added to this list.
        /// </summary>
        static void CheckInit()
        {
            if (Init) return;

            List<string> keys = new List<string>();

            keys.Add("#00FFFFFF");
            keys.Add("#08FFFFFF");
            keys.Add("#15FFFFFF");
            keys.Add("#32000000");
            keys.Add("#32EEEEEE");

            foreach (var key in keys)
            {
                var color = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(key);
                colorKeys[key] = color;
                brushKeys[color] = new System.Windows.Media.SolidColorBrush(color);
            }
            Init = true;
        }
        public static System.Windows.Media.Color GetColor(bool isOver, bool isMouseDown)
        {
            CheckInit();

            var key = ChangeColor(isOver, isMouseDown);

            return colorKeys[key];
        }

        /// <summary>
        /// Returns the cached brush, so every caller in the same state shares one SolidColorBrush
        /// instance.
        /// </summary>
        public static System.Windows.Media.SolidColorBrush GetBrush(bool isOver, bool isMouseDown)
        {
            return brushKeys[GetColor(isOver, isMouseDown)];
        }


        /// <summary>
        /// Wrappers are keyed by the action itself, so detaching with an equal delegate finds
        /// the wrapper made at attach time.
        /// </summary>
        static Dictionary<Action, Wpf.Ui.Appearance.ThemeChangedEvent> themeChangedEvents = new Dictionary<Action, Wpf.Ui.Appearance.ThemeChangedEvent>();
        /// <summary>
        /// How many times each action is attached; its wrapper stays in themeChangedEvents until
        /// every attach has been matched by a detach.
        /// </summary>
        static Dictionary<Action, int> themeChangedCounts = new Dictionary<Action, int>();

        static Wpf.Ui.Appearance.ThemeChangedEvent? GetEvent(Action OnThemeChanged)
        {
            if (themeChangedEvents.TryGetValue(OnThemeChanged, out var @event))
                return @event;
            return null;
        }
        /// <summary>
        /// Reuses the existing wrapper for an equal action, so repeated attaches subscribe the same
        /// delegate and detaches can remove it.
        /// </summary>
        static Wpf.Ui.Appearance.ThemeChangedEvent CreateEvent(Action OnThemeChanged)
        {
            if(themeChangedEvents.TryGetValue(OnThemeChanged, out var @event))
                return @event;
            
            var newEvent = new Wpf.Ui.Appearance.ThemeChangedEvent((s, e) =>
            {
                OnThemeChanged.Invoke();
            });

            themeChangedEvents[OnThemeChanged] = newEvent;

            return newEvent;
        }

        public static void AttachThemeChanged(Action OnThemeChanged)
        {
            CheckInit();
            
            // Attaching twice subscribes the wrapper twice, so the action runs twice per theme
            // change until it is detached once.
            Wpf.Ui.Appearance.ApplicationThemeManager.Changed += CreateEvent(OnThemeChanged);
            themeChangedCounts[OnThemeChanged] = themeChangedCounts.GetValueOrDefault(OnThemeChanged) + 1;
            // Runs the action at once so the caller applies the current theme without waiting for
            // a change.
            OnThemeChanged?.Invoke();
        }
        /// <summary>
        /// Removes one subscription per call; when the count reaches zero, both dictionaries drop
        /// the action. Detaching an action that was never attached does nothing.
        /// </summary>
        public static void DeAttachThemeChanged(Action OnThemeChanged)
        {
            CheckInit();
            var thm = GetEvent(OnThemeChanged);

            if (thm is not null)
            {
                Wpf.Ui.Appearance.ApplicationThemeManager.Changed -= thm;
                if (--themeChangedCounts[OnThemeChanged] <= 0)
                {
                    themeChangedEvents.Remove(OnThemeChanged);
                    themeChangedCounts.Remove(OnThemeChanged);
                }
            }
        }
    }
}
