/*
 * Provides three WPF user controls: a plain playlist selector, a link button that tints its
 * background on hover and press, and a lyric line that colors and scales its text by sync state.
 * The link button's ChangeColor picks a translucent ARGB overlay from IsClickable, the current app
 * theme and the pointer state, and its mouse handlers and ChangeTheme all route through it. The
 * lyric control keeps a private state field beside the SyncState dependency property.
 * RefreshForeground turns that field, the theme and hover into one of six cached brushes, and
 * UpdateSize animates the font size from NeutralFontSize. A left click on a lyric line asks the
 * synced lyrics pages to seek to the line's offset.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using ELRIBEX.Components.Scripts;
namespace ELRIBEX.Views.CustomControls
{
    /// <summary>
    /// Interaktionslogik für SpotifyPlaylistSelect.xaml
    /// </summary>
    public partial class SpotifyPlaylistSelect : UserControl
    {
        public SpotifyPlaylistSelect()
        {
            InitializeComponent();
        }
    }
}
namespace ELRIBEX.Views.CustomControls
{
    /// <summary>
    /// Interaktionslogik für ViewBoxLinkButton.xaml
    /// </summary>
    public partial class ViewBoxLinkButton : UserControl
    {
        /// <summary>
        /// When not blank, Grid_MouseDown opens this address after OnClick has run.
        /// </summary>
        public string Link = string.Empty;
        public static readonly DependencyProperty IsClickableProperty =
    DependencyProperty.Register(
        nameof(IsClickable),
        typeof(bool),
        typeof(ViewBoxLinkButton),
        new PropertyMetadata(true)
    );
        public bool IsClickable
        {
            get { return (bool)GetValue(IsClickableProperty); }
            // The cursor change lives only in this CLR setter, which WPF skips when the property
            // is set by binding, style or SetValue.
            set
            {
                SetValue(IsClickableProperty, value);
                this.Cursor = value ? System.Windows.Input.Cursors.Hand : System.Windows.Input.Cursors.Arrow;
                // Border and control get the same cursor so the hand shows over every part of the
                // button.
                border.Cursor = Cursor;
                userControl.Cursor = Cursor;
            }
        }
        public System.EventHandler OnClick;

        public ViewBoxLinkButton()
        {
            InitializeComponent();
            // Re-applies the idle background whenever the app theme switches, so the overlay
            // matches the new light or dark palette.
            Wpf.Ui.Appearance.ApplicationThemeManager.Changed += (s, e) => ChangeTheme();
            ChangeTheme();
        }

        bool isDarkMode => Wpf.Ui.Appearance.ApplicationThemeManager.GetAppTheme() == Wpf.Ui.Appearance.ApplicationTheme.Dark;
        /// <summary>
        /// Press outranks hover, and a non-clickable button always stays fully transparent. For
        /// example, dark theme with isOver and isMouseDown both true gives "#08FFFFFF", while light
        /// theme and hover only gives "#32EEEEEE".
        /// </summary>
        public void ChangeColor(bool isOver, bool isMouseDown)
        {
            string color = "#00FFFFFF";
            if (IsClickable)
            {
                if (isDarkMode)
                {
                    if (isMouseDown)
                        color = "#08FFFFFF";
                    else if (isOver)
                        color = "#15FFFFFF";
                }
                else
                {
                    if (isMouseDown)
                        color = "#32000000";
                    else if (isOver)
                        color = "#32EEEEEE";
                }
            }
            borderbackgroundBrush.Color = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(color);
        }
        private void Grid_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Right and middle clicks neither tint nor trigger the button.
            if (e.ChangedButton != System.Windows.Input.MouseButton.Left)
                return;

            // The press tint is applied even when not clickable, but ChangeColor then resolves to
            // transparent anyway.
            ChangeColor(true, true);
            if (IsClickable)
            {
                // Subscribers run before the link opens, so both happen on one press when both are
                // set.
                OnClick?.Invoke(this, e);
                if (!string.IsNullOrWhiteSpace(Link))
                {
                    Misc.OpenUrl(Link);
                }
            }
        }
        private void grid_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            ChangeColor(true, false);
        }

        private void grid_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            ChangeColor(false, false);
        }
        public void ChangeTheme()
        {
            ChangeColor(false, false);
            border.InvalidateVisual();
        }

        public void SetTooltip(string v)
        {
            base.ToolTip = v;
            border.ToolTip = v;
        }

        private void userControl_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // The pointer is still over the control after release, so it returns to the hover tint
            // rather than the idle one.
            ChangeColor(true, false);
        }
    }
}
namespace ELRIBEX.Views.CustomControls.SyncedLyric
{
    public partial class LyricTextBlock : UserControl
    {
        // --- Colors existierender Farben in Dunklen Modus -----------------
        static readonly System.Windows.Media.Color Next = System.Windows.Media.Color.FromRgb(150, 150, 150);
        /// <summary>
        /// The six colors must stay distinct because they are the keys of the brush cache below.
        /// </summary>
        static readonly System.Windows.Media.Color Current = System.Windows.Media.Color.FromRgb(250, 255, 255);
        static readonly System.Windows.Media.Color Passed = System.Windows.Media.Color.FromRgb(80, 80, 80);
        // --- Colors existierender Farben in Hellen Modus -----------------
        static readonly System.Windows.Media.Color Passed_light = System.Windows.Media.Color.FromRgb(180, 180, 180);
        static readonly System.Windows.Media.Color Current_light = System.Windows.Media.Color.FromRgb(20, 20, 20);
        static readonly System.Windows.Media.Color Next_light = System.Windows.Media.Color.FromRgb(120, 120, 120);

        // --- Brushes (cached) ------------------------------------------------
        static Dictionary<System.Windows.Media.Color, System.Windows.Media.Brush> brushes = new()
        {
            { Passed, new System.Windows.Media.SolidColorBrush(Passed) },
            { Current, new System.Windows.Media.SolidColorBrush(Current) },
            { Next, new System.Windows.Media.SolidColorBrush(Next) },
            { Passed_light, new System.Windows.Media.SolidColorBrush(Passed_light) },
            { Current_light, new System.Windows.Media.SolidColorBrush(Current_light) },
            { Next_light, new System.Windows.Media.SolidColorBrush(Next_light) },
        };

        // --- SyncState dependency ------------------------------------------------
        public static readonly DependencyProperty SyncStateProperty =
            DependencyProperty.Register(
                nameof(SyncState),
                typeof(State),
                typeof(LyricTextBlock),
                new PropertyMetadata(State.Next, OnSyncStateChanged));

        /// <summary>
        /// Kept separately from the Line property so GetOffset and the click handler can read the
        /// current line's offset.
        /// </summary>
        private ELRIBEX.Components.MRA_Backend.LyricsData.LyricsLine _line;

        /// <summary>
        /// Working state used for coloring and sizing; it can differ from SyncState after SetState
        /// and is reset to SyncState on Loaded and on mouse leave.
        /// </summary>
        private State state;
        private State previousState;
        private double NeutralFontSize;
        private bool isMouseOver = false;

        private static void OnSyncStateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Non-State values are ignored, so only a real enum value reaches ApplySyncState.
            if (d is LyricTextBlock tb && e.NewValue is State st)
                tb.ApplySyncState(st);
        }
        // --- Line dependency ------------------------------------------------

        public static readonly DependencyProperty LineProperty =
        DependencyProperty.Register(
            nameof(Line),
            typeof(ELRIBEX.Components.MRA_Backend.LyricsData.LyricsLine),
            typeof(LyricTextBlock),
            new PropertyMetadata(null, OnLineChanged));
        private static void OnLineChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is LyricTextBlock tb)
                tb.ApplyLine(e.NewValue as ELRIBEX.Components.MRA_Backend.LyricsData.LyricsLine);
        }

        private static bool isDarkMode => Wpf.Ui.Appearance.ApplicationThemeManager.GetAppTheme() == Wpf.Ui.Appearance.ApplicationTheme.Dark;
        public State SyncState
        {
            get => (State)GetValue(SyncStateProperty);
            set => SetValue(SyncStateProperty, value);
        }
        public ELRIBEX.Components.MRA_Backend.LyricsData.LyricsLine Line
        {
            get => (ELRIBEX.Components.MRA_Backend.LyricsData.LyricsLine)GetValue(LineProperty);
            set => SetValue(LineProperty, value);
        }

        /// <summary>
        /// Changes only the private state field, not SyncState, so a later mouse leave overwrites
        /// it with SyncState. The equality check runs before any thread marshalling.
        /// </summary>
        public void SetState(State state, bool changeSize = true)
        {
            if (state == this.state)
                return;
            if (!Dispatcher.CheckAccess())
            {
                // marshal back to UI thread
                Dispatcher.Invoke(() => SetState(state, changeSize: true));
                return;
            }
            previousState = this.state;
            this.state = state;
            RefreshForeground(changeSize);
        }
        private void ApplySyncState(State newState)
        {
            // The thread check comes first here, so the comparison with state always runs on the
            // UI thread.
            if (!Dispatcher.CheckAccess())
            {
                // marshal back to UI thread
                Dispatcher.Invoke(() => ApplySyncState(newState));
                return;
            }

            if (state == newState)
                return;

            previousState = state;
            state = newState;
            RefreshForeground(true);
        }
        private void ApplyLine(ELRIBEX.Components.MRA_Backend.LyricsData.LyricsLine line)
        {
            _line = line;

            // A cleared line empties the text block; whitespace-only text instead shows a music
            // note placeholder so the row keeps its height.
            if (line == null)
            {
                text.Text = string.Empty;
                return;
            }

            text.Text = string.IsNullOrWhiteSpace(line.Text) ? "♪" : line.Text;
        }
        void RefreshForeground(bool changeSize)
        {
            System.Windows.Media.Color color;

            // Hover forces the highlight color of the active theme without touching state, so
            // leaving restores the sync-based color.
            if (isMouseOver)
            {
                color = isDarkMode ? Current : Current_light;
            }
            else
            {
                if (isDarkMode)
                {
                    color = state switch
                    {
                        State.Current => Current,
                        State.Passed => Passed,
                        State.Next => Next,
                        _ => Next,
                    };
                }
                else
                {
                    color = state switch
                    {
                        State.Current => Current_light,
                        State.Passed => Passed_light,
                        State.Next => Next_light,
                        _ => Next_light,
                    };
                }
            }

            // Every branch above yields one of the six cached colors; a new color needs its own
            // brush entry or this lookup throws KeyNotFoundException.
            text.Foreground = brushes[color];
            if (changeSize)
            {
                UpdateSize();
            }
        }

        public System.Windows.TextAlignment TextAlignment
        {
            get => text.TextAlignment;
            set => text.TextAlignment = value;
        }
        public double TextFontSize
        {
            get => (double)GetValue(TextFontSizeProperty);
            set => SetValue(TextFontSizeProperty, value);
        }
        public static readonly DependencyProperty TextFontSizeProperty =
        DependencyProperty.Register(
            nameof(TextFontSize),
            typeof(double),
            typeof(LyricTextBlock),
            new PropertyMetadata(20.0, OnTextFontSizeChanged));

        /// <summary>
        /// Updates both the shown size and the neutral base, then animates to the scaled size for
        /// the current state; the default of 20 gives 25 for Current.
        /// </summary>
        private static void OnTextFontSizeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is LyricTextBlock tb && e.NewValue is double size)
            {
                tb.text.FontSize = size;
                tb.NeutralFontSize = size;
                tb.UpdateSize();
            }
        }


        public enum State { Passed, Current, Next }
        /// <summary>
        /// Scales relative to NeutralFontSize: with 20, Passed gives 15, Current 25 and Next 18.
        /// The default branch is only reached for values outside the three enum members.
        /// </summary>
        private void UpdateSize()
        {
            double targetSize = NeutralFontSize;

            switch (state)
            {
                case State.Passed: targetSize = NeutralFontSize * 0.75; break;
                case State.Current: targetSize = NeutralFontSize * 1.25; break;
                case State.Next: targetSize = NeutralFontSize * 0.9; break;
                default: targetSize = NeutralFontSize; break;
            }

            // No From value is set, so each animation starts from the currently shown size, and an
            // interrupted transition continues smoothly.
            var anim = new System.Windows.Media.Animation.DoubleAnimation
            {
                To = targetSize,
                Duration = TimeSpan.FromMilliseconds(220),
                EasingFunction = new System.Windows.Media.Animation.QuadraticEase { EasingMode = System.Windows.Media.Animation.EasingMode.EaseOut }
            };

            // The running animation holds FontSize, so it takes precedence over the direct
            // FontSize assignment in OnTextFontSizeChanged.
            text.BeginAnimation(TextBlock.FontSizeProperty, anim);
        }
        public LyricTextBlock()
        {
            InitializeComponent();
            // Captures the size set in XAML as the scaling base until TextFontSize is changed.
            NeutralFontSize = text.FontSize;
            Loaded += (_, _) =>
            {
                // Syncs the field with the bound SyncState and colors without resizing, so the
                // first layout uses the neutral size.
                state = SyncState;
                RefreshForeground(false);
            };
        }

        public LyricTextBlock(ELRIBEX.Components.MRA_Backend.LyricsData.LyricsLine syncedtext) : this()
        {
            // Assigning Line runs OnLineChanged and fills the text. The state field starts at
            // Passed, the enum's first member, so SetState(Next) is not skipped and animates to
            // the Next size.
            Line = syncedtext;
            SetState(State.Next);
            RefreshForeground(true);
        }
        public LyricTextBlock(ELRIBEX.Components.Data.LyricData.Syncedtext syncedtext) : this()
        {
            // Colors and sizes from the field's initial state, Passed, until Loaded copies
            // SyncState in.
            RefreshForeground(true);
        }


        public int GetOffset()
        {
            // Returns 0 when no line is set.
            return _line?.Offset ?? 0;
        }
        private void UserControl_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            isMouseOver = true;
            RefreshForeground(false);
        }

        private void UserControl_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            isMouseOver = false;
            // Drops any state set through SetState and falls back to the bound SyncState.
            state = SyncState;
            RefreshForeground(false);
        }

        private void UserControl_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Only a left click on a control that has a line seeks.
            if (e.ChangedButton != System.Windows.Input.MouseButton.Left || _line == null)
                return;
            // Both page instances are tried and either may be null; whichever exists jumps to the
            // line's offset.
            Windows.New.Page.SyncedLyricsPage1.Instance?.JumpToTime(_line.Offset);
            Pages.New_2026.MusicActionPages.SyncedLyricsPage.Instance?.JumpToTime(_line.Offset);
            // Marks the click handled so it does not bubble up to parent handlers.
            e.Handled = true;
        }
    }
}
