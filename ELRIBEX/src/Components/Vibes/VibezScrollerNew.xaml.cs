/*
 * Shows songs as a vertical feed that is read one item at a time. Batches of contexts come from an
 * injected loader; items are skipped when their music id is empty or already seen, and the rest
 * are appended to a linked list of nodes. Only the current node and up to two neighbours on each
 * side sit in the panel. Each move rebuilds that window, animates the scroller to the current
 * element, and then starts the song's preview through the shared player. Being three or fewer
 * nodes from the end fetches the next batch, and an empty or short batch marks the end. Navigation
 * attaches and detaches the window and play-state handlers, and the colours and background image
 * follow the current song.
 */
using JadShazamAPI.Components.New;
using ELRIBEX.Components.Animations;
using ELRIBEX.Components.Data.Playlist.New_2026;
using ELRIBEX.Components.Helpers;
using ELRIBEX.Components.Interfaces;
using ELRIBEX.Components.Scripts;
using ELRIBEX.Views.CustomControls.SyncedLyric;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Threading;

namespace ELRIBEX.Components.Vibes;
public partial class VibezScrollerNew : Page, INavigationAware, INotifyPropertyChanged, IBackgroundImageAnimated, IBackground
{
    /// <summary>
    /// Set by the constructor and again on navigating back; each node's visual binds its height to
    /// this instance's ActualHeight.
    /// </summary>
    public static VibezScrollerNew? Instance { get; private set; }
    public event PropertyChangedEventHandler? PropertyChanged;
    protected void NotifyPropertyChanged(string? name = null) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    private static VibePlayer Player => VibePlayer.Instance;
    public LerpingColorProp SideGlowColor { get; } = new LerpingColorProp
    {
        Seconds = 0.81f
    };
    public LerpingColorProp BackgroundColor { get; } = new LerpingColorProp
    {
        Seconds = 0.81f
    };

    // ── Batch loader (injected) ─────────────────────────────────────────────
    private readonly IBatchedLoader<MusicDataContext> _loader;
    /// <summary>
    /// The index text is made visible and updated on each play only when this is zero or more.
    /// </summary>
    private readonly int _totalCount; // -1 = unknown

    // ── Node-linked list ────────────────────────────────────────────────────
    private readonly List<VibeNode> _nodes = [];
    private VibeNode? _current;

    // ── Scroll state ────────────────────────────────────────────────────────
    private readonly int _prefetchThreshold = 3; // prefetch when 3 nodes from end
    private readonly int _batchSize = 5;         // how many items to fetch per batch
    private readonly int _scrollAnimMs = 350;
    /// <summary>
    /// A wheel step must exceed this after the sign flip, so a full notch of 120 moves one item and
    /// small touchpad deltas do nothing.
    /// </summary>
    private readonly float _scrollEpsilon = 80f;

    /// <summary>
    /// True while a scroll animation runs; it blocks further moves and keeps OnScrollChanged from
    /// snapping back mid-animation.
    /// </summary>
    private bool _scrolling;
    /// <summary>
    /// When false, a preview that finishes loading is stopped instead of played, and late image
    /// loads no longer set the background.
    /// </summary>
    private bool _focused;
    private bool _reachedEnd;
    private bool _isLoading;
    /// <summary>
    /// The offset passed to the loader; it advances by the raw batch size, counting items that were
    /// dropped as duplicates or for lacking an id.
    /// </summary>
    private int _skip;
    /// <summary>
    /// Replaced on each load and cancelled on unload, which ends the pending request.
    /// </summary>
    private CancellationTokenSource _loadCts = new();
    /// <summary>
    /// A repeated id from a later batch is skipped, so no song appears twice.
    /// </summary>
    private readonly HashSet<string> _seenIds = new();
    public VibezScrollerNew(IBatchedLoader<MusicDataContext> loader, int totalCount = -1)
    {
        InitializeComponent();

        Instance = this;
        _loader = loader;
        _totalCount = totalCount;

        if (totalCount >= 0)
        {
            indexText.Visibility = Visibility.Visible;
            UpdateIndexText(0);
        }

        // Clears the window image; the song's image is set later through _setBGImage once it has
        // loaded.
        MainWindow.Instance.SetBGImage(null);
        SetBackgroundOverlay();

        VibePlayState.Instance.PropertyChanged += OnVibePlayStateChanged;

        controller.Volume = (float)VibePlayState.Instance.Volume;
        controller.OnPlayPauseChanged += (s, e) => VibePlayState.Instance.IsPlaying = controller.IsPlaying;

        MainWindow.Instance.KeyDown += OnKeyDown;
        MainWindow.Instance.SizeChanged += OnWindowSizeChanged;
        MainWindow.Instance.StateChanged += OnWindowSizeChanged;

        // Removing before adding keeps a single subscription, since Loaded fires again each time
        // the page comes back.
        Loaded += (_, _) => { SizeChanged -= OnWindowSizeChanged; SizeChanged += OnWindowSizeChanged; };
        Unloaded += OnUnloaded;

        // Content stays hidden behind the loading panel until LoadInitialAsync has the first
        // batch.
        MainContent.Visibility = Visibility.Hidden;
        LoadingPanel.Visibility = Visibility.Visible;

        // Load first batch then start
        _ = LoadInitialAsync();
    }
    public void OnNavigatedTo()
    {
        Instance = this;

        // Unloaded removed these on leaving; back on the page they are attached again (once).
        VibePlayState.Instance.PropertyChanged -= OnVibePlayStateChanged;
        VibePlayState.Instance.PropertyChanged += OnVibePlayStateChanged;
        MainWindow.Instance.KeyDown -= OnKeyDown;
        MainWindow.Instance.KeyDown += OnKeyDown;
        MainWindow.Instance.SizeChanged -= OnWindowSizeChanged;
        MainWindow.Instance.SizeChanged += OnWindowSizeChanged;
        MainWindow.Instance.StateChanged -= OnWindowSizeChanged;
        MainWindow.Instance.StateChanged += OnWindowSizeChanged;

        _focused = true;
        // Snaps back to the current node and starts its preview again, because the player was
        // disposed on leaving.
        ScrollToCurrent();
        PlayCurrent();

        SetBackgroundOverlay();
    }
    public void OnNavigatedFrom()
    {
        if (Instance == this) Instance = null!;
        _focused = false;
        // A left page must not toggle the shared player when the play state changes.
        VibePlayState.Instance.PropertyChanged -= OnVibePlayStateChanged;

        Player.Dispose();
    }
    /// <summary>
    /// The host passes its setter; OnImageLoad calls it when the current song's final image is
    /// ready.
    /// </summary>
    public void OnBackgroundImageLoaded(Action<ImageSource?> setBGImage) => _setBGImage = setBGImage;
    private Action<ImageSource?>? _setBGImage;
    private void OnUnloaded(object sender, RoutedEventArgs e)
    {
        // Ends a pending batch request; LoadMoreAsync swallows the cancellation.
        _loadCts.Cancel();
        MainWindow.Instance.SizeChanged -= OnWindowSizeChanged;
        MainWindow.Instance.KeyDown -= OnKeyDown;
        MainWindow.Instance.StateChanged -= OnWindowSizeChanged;
    }
    #region Background Overlay
    private void SetBackgroundOverlay()
    {
        var brush = new SolidColorBrush();

        // The overlay colour is bound to BackgroundColor, so its lerped transitions show without
        // replacing the rectangle.
        BindingOperations.SetBinding(
            brush,
            SolidColorBrush.ColorProperty,
            new Binding(nameof(BackgroundColor.Color))
            {
                Source = BackgroundColor,
                Mode = BindingMode.OneWay
            });

        var rect = new Rectangle
        {
            Fill = brush,
            Opacity = 0.46
        };

        MainWindow.Instance.SetBackgroundOverlay(rect);
    }
    #endregion
    #region Loading
    private async Task LoadInitialAsync()
    {
        await LoadMoreAsync();

        // Runs even when the first batch failed or was empty; then _current is null, so
        // RebuildPanel and PlayCurrent return at once and ScrollToCurrent goes to offset 0.
        Dispatcher.Invoke(() =>
        {
            FadeAnimation.FadeOut(LoadingPanel, 200, finish: Visibility.Hidden,
                onComplete: () => LoadingPanel.IsHitTestVisible = false);
            FadeAnimation.FadeIn(MainContent, 200);

            _current = _nodes.FirstOrDefault();
            RebuildPanel();
            ScrollToCurrent();
            PlayCurrent();
        });
    }
    private async Task LoadMoreAsync()
    {
        // Stops overlapping calls from prefetch and the scroll end from fetching the same offset
        // twice.
        if (_isLoading || _reachedEnd) return;
        _isLoading = true;
        ShowLoadingRing(true);
        _loadCts = new CancellationTokenSource();

        try
        {
            var batch = (await _loader.GetItems(_skip, _batchSize, _loadCts.Token)).ToList();

            if (batch.Count == 0)
            {
                _reachedEnd = true; // server returned nothing, genuinely reached the end
                return;
            }

            foreach (var ctx in batch)
            {
                var musicId = ctx.Music?.Id;
                // An item without an id cannot be checked against _seenIds and is dropped.
                if (string.IsNullOrEmpty(musicId)) continue;
                if (!_seenIds.Add(musicId)) continue; // already have this one

                // Index matches the position in _nodes, which CheckPrefetch uses to count the
                // nodes still ahead.
                var node = new VibeNode(ctx) { Index = _nodes.Count };
                if (_nodes.Count > 0)
                {
                    var last = _nodes[^1];
                    last.Next = node;
                    node.Previous = last;
                }
                _nodes.Add(node);
            }

            _skip += batch.Count;

            // A short batch, such as 3 of 5, is taken as the last page, so no later request is
            // made.
            if (batch.Count < _batchSize) _reachedEnd = true;
        }
        catch (OperationCanceledException) { }
        catch (Exception e)
        {
            // A failing source (e.g. offline) adds nothing and is not taken as the end; after the
            // first batch the loading panel still hides.
            GarmeTo.Debugg.WriteLine("Vibes batch failed: " + e.Message);
        }
        finally
        {
            _isLoading = false;
            ShowLoadingRing(false);
        }
    }
    #endregion
    #region STAGING PANEL
    private void RebuildPanel()
    {
        // Marshals synchronously to the UI thread when called from another thread.
        if (!Dispatcher.CheckAccess()) { Dispatcher.Invoke(RebuildPanel); return; }

        if (_current == null)
            return;

        // Clearing and re-adding keeps at most five elements in the panel; nodes outside the
        // window keep their cached UI but are not shown.
        panel.Children.Clear();

        foreach (var node in GetWindowNodes(_current, 2, 2))
        {
            panel.Children.Add(node.GetUI());
        }

        ScrollToCurrent();
    }
    /// <summary>
    /// Yields up to behind previous nodes in list order, then center, then up to ahead following
    /// ones. For example, center index 1 with 2 and 2 yields 0, 1, 2, 3 when enough nodes follow.
    /// </summary>
    private static IEnumerable<VibeNode> GetWindowNodes(VibeNode center, int behind, int ahead)
    {
        var before = new List<VibeNode>();

        var node = center.Previous;

        int i = 0;
        while (i < behind && node != null)
        {
            before.Add(node);
            i++;
            node = node.Previous;
        }

        // The nodes were collected walking backwards, so reversing puts them back in ascending
        // order.
        before.Reverse();
        foreach (var n in before)
            yield return n;

        yield return center;

        node = center.Next;

        if (node == null)
            yield break;

        i = 0;
        while (i < ahead && node != null)
        {
            yield return node;
            node = node.Next;
            i++;
        }
    }
    /// <summary>
    /// A null target, at either edge, goes to HandleScrollEnd, which may load or show the end
    /// message but does not move; a later step moves onto any new nodes.
    /// </summary>
    private async void ScrollTo(VibeNode? target)
    {
        if (target == null)
        {
            await HandleScrollEnd();
            return;
        }

        if (_current == target || _scrolling)
            return;

        _scrolling = true;
        // Called before _current changes, so OnContextChanged still sees the old song and can
        // unhook its image callback.
        OnContextChanged(target.Context.Music);

        // Fades the outgoing preview to zero while the scroll runs.
        Player.Fade(Player.Volume, 0f, 0.2f);

        MainScroller.Padding = new Thickness(10, 0, 10, 0);

        _current = target;
        RebuildPanel();

        // get position
        double targetOffset = CalculatePanelOffset(_current);

        // animate
        await ScrollToAnimAsync(MainScroller, targetOffset);

        // The new preview starts only after the animation has completed.
        PlayCurrent();

        _scrolling = false;
        // Loads the next batch while a few nodes are still ahead, so the end is not hit first.
        CheckPrefetch();
    }
    private async Task HandleScrollEnd()
    {
        if (_reachedEnd)
        {
            // With the end reached, the message appears only when the current node is the last
            // one.
            if (_current?.Next == null) ShowEndSnackbar();
            return;
        }
        await LoadMoreAsync();
    }
    private void ScrollToNext() => ScrollTo(_current?.Next);
    private void ScrollToPrevious() => ScrollTo(_current?.Previous);
    private void ScrollToCurrent()
    {
        if (!Dispatcher.CheckAccess()) { Dispatcher.Invoke(ScrollToCurrent); return; }
        double targetOffset = CalculatePanelOffset(_current);
        MainScroller.ScrollToVerticalOffset(targetOffset);
    }
    /// <summary>
    /// Sums the rendered heights of the panel children before the target. For example, three
    /// children of 800 each with the target third gives 1600; a target not in the panel gives the
    /// total height.
    /// </summary>
    private double CalculatePanelOffset(VibeNode? target)
    {
        if (target == null)
            return 0; // out of bounds

        // Passing false returns the cached element without taking it out of the panel.
        VibeUI ui = target.GetUI(false);

        double offset = 0;

        foreach (UIElement child in panel.Children)
        {
            if (ReferenceEquals(child, ui))
                return offset;

            offset += child.RenderSize.Height;
        }

        return offset;
    }
    private void PlayCurrent()
    {
        var node = _current;
        if (node == null) return;

        if (_totalCount >= 0) UpdateIndexText(node.Index);
        // Playback setup runs on a pool thread, where GetUI marshals back to the dispatcher. The
        // captured node fixes which song loads, even if _current changes meanwhile.
        _ = Task.Run(() => PlayAsync(node.GetUI(false)));
    }
    private async Task PlayAsync(VibeUI? ui)
    {
        if (ui == null) return;

        // A song without a preview URL is filled in first; still none is no connection problem.
        var music = ui.MusicDataContext.Music;
        if (music != null && string.IsNullOrEmpty(music.PreviewAudio))
        {
            // Failures are ignored; the empty-preview check below then returns quietly.
            try { await music.FillInformationAsync(); } catch (Exception) { }
        }
        if (string.IsNullOrEmpty(music?.PreviewAudio)) return;

        // A false result is treated as a connection problem and shows the prompt.
        bool success = await Player.SetNewVibeAsync(music.PreviewAudio);
        if (!success)
        {
            MainWindow.Instance.ShowCheckInternetConnection();
            return;
        }

        // The user may have scrolled on or left while this was loading. Only a still-current
        // element on a focused page plays, and a page that was left stops the player.
        if (GetCurrentUI() != ui || !_focused)
        {
            if (!_focused) Player.Stop();
            return;
        }

        Dispatcher.Invoke(() =>
        {
            OnContextChanged(ui.MusicDataContext.Music);

            // Hands this element's progress bar to the controller, rewinds to zero and plays.
            controller.progressBar = ui.GetProgressBar();
            controller.Set(() => Player);
            Player.JumpToSecond(0);
            controller.Play();

            ui.OnStartView();
        });
    }
    private VibeUI? GetCurrentUI()
    {
        return _current?.GetUI(false);
    }
    private void OnContextChanged(NewMusic? music)
    {
        // When called from PlayAsync, both songs are the same, so the handler is removed and added
        // back once rather than being hooked twice.
        NewMusic? lastMusic = _current?.Context.Music;
        if (lastMusic is not null)
            MusicDataContext.Get(lastMusic.Id).HighImageLoader.RemoveOnFinalImageLoaded(OnImageLoad);

        SideGlowColor.Color = (music?.Colors?.TextColor1).ToMediaColor();
        BackgroundColor.Color = GetAdjustedBackground(music).ToMediaColor();

        if (music != null)
            MusicDataContext.Get(music.Id).HighImageLoader.OnFinalImageLoaded(OnImageLoad);
    }
    private void OnImageLoad(NewMusic music, ImageSource source)
    {
        // Images that arrive for a song that is no longer current, or after the page was left, are
        // ignored.
        if (_focused && music != null && music.MatchesId(_current?.Context.Music))
            _setBGImage?.Invoke(source);
    }
    /// <summary>
    /// Computes the contrast ratio against white as (lighter + 0.05) / (darker + 0.05); below 4.5
    /// the colour is lerped 43% toward black. If white's luminance is 1, a background of 0.3 gives
    /// 1.05 / 0.35 = 3.0 and is darkened, while 0.1 gives 7.0 and is kept.
    /// </summary>
    private static System.Drawing.Color? GetAdjustedBackground(NewMusic? music)
    {
        var raw = music?.Colors?.Background;
        if (raw is null) return raw;

        double lumBg = raw.Value.GetLuminance();
        double lumWhite = System.Drawing.Color.White.GetLuminance();

        double contrast = (Math.Max(lumBg, lumWhite) + 0.05) / (Math.Min(lumBg, lumWhite) + 0.05);

        if (contrast >= 4.5) return raw;

        return raw.Value.LerpDrawing(System.Drawing.Color.Black, 0.43f);
    }
    #endregion
    #region Loadings
    private void UpdateIndexText(int index)
    {
        if (_totalCount < 0) return;
        // Shown one-based, so index 0 of 20 reads 1/20.
        indexText.Text = $"{index + 1}/{_totalCount}";
    }
    private void ShowLoadingRing(bool visible)
    {
        if (!Dispatcher.CheckAccess())
        {
            Dispatcher.Invoke(() => ShowLoadingRing(visible));
            return;
        }
        if (visible)
            FadeAnimation.FadeIn(loadingRing);
        else
            FadeAnimation.FadeOut(loadingRing, finish: Visibility.Hidden);
    }
    private void ShowEndSnackbar()
    {
        App.RunOnUIAction(() => MainWindow.Instance.ShowSnackBar(
            Lepo.i18n.Translator.String("vibez.end.message"),
            Lepo.i18n.Translator.String("vibez.reachedEnd"),
            HugeIconsWPF.HugeIconSymbol.ThumbsUpIcon,
            4200,
            Wpf.Ui.Controls.ControlAppearance.Secondary));
    }
    #endregion
    #region Scroll Animation
    private Task ScrollToAnimAsync(ScrollViewer sv, double target)
    {
        var tcs = new TaskCompletionSource();
        // If the scroller is already at the target, the task completes at once and no storyboard
        // is started.
        if (sv.VerticalOffset == target) { tcs.SetResult(); return tcs.Task; }

        var anim = new DoubleAnimation
        {
            From = sv.VerticalOffset,
            To = target,
            Duration = TimeSpan.FromMilliseconds(_scrollAnimMs),
            EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut }
        };

        var sb = new Storyboard();
        sb.Children.Add(anim);
        Storyboard.SetTarget(anim, sv);
        // ScrollViewer.VerticalOffset cannot be set directly, so the storyboard animates this
        // attached property instead.
        Storyboard.SetTargetProperty(anim, new PropertyPath(ScrollViewerBehavior.VerticalOffsetProperty));

        sb.Completed += (_, _) =>
        {
            // Sets the exact final offset before completing the task that ScrollTo awaits.
            sv.ScrollToVerticalOffset(target);
            tcs.TrySetResult();
        };

        sb.Begin();
        return tcs.Task;
    }
    #endregion
    #region Event Handlers
    private void OnWindowSizeChanged(object? sender, EventArgs e) => ScrollToCurrent();
    /// <summary>
    /// Syncs the controller with the shared play state. Toggling only when the two differ stops a
    /// loop, since the controller's OnPlayPauseChanged writes IsPlaying back.
    /// </summary>
    private void OnVibePlayStateChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(VibePlayState.Volume))
        {
            controller.Volume = (float)VibePlayState.Instance.Volume;
        }
        else if (e.PropertyName == nameof(VibePlayState.IsPlaying))
        {
            if (VibePlayState.Instance.IsPlaying && !controller.IsPlaying)
            {
                controller.PlayPause();
            }
            else if (!VibePlayState.Instance.IsPlaying && controller.IsPlaying)
            {
                controller.PlayPause();
            }
        }
    }
    #endregion
    #region Keys & Mouse
    private void OnKeyDown(object sender, KeyEventArgs e)
    {
        // Keys are handled by default; any other key is passed on but still snaps the scroller
        // back to the current node.
        e.Handled = true;

        switch (e.Key)
        {
            case Key.Up: ScrollToPrevious(); break;
            case Key.Space: controller.PlayPause(); break;
            case Key.Down: ScrollToNext(); break;
            default: e.Handled = false; ScrollToCurrent(); break;
        }
    }
    private void OnMouseWheel(object sender, MouseWheelEventArgs e)
    {
        e.Handled = true;
        if (_scrolling) return;
        // A downward wheel turn gives a negative Delta, so negating it makes positive mean the
        // next item.
        HandleScroll(-e.Delta);
    }
    private void OnScrollChanged(object sender, ScrollChangedEventArgs e)
    {
        // Any scroll not made by the animation, such as one from layout or the scrollbar, snaps
        // back to the current node.
        if (!_scrolling) ScrollToCurrent();
        e.Handled = true;
    }
    private void HandleScroll(float delta)
    {
        if (delta == 0 || _scrolling) return;

        if (delta > _scrollEpsilon) ScrollToNext();
        else if (delta < -_scrollEpsilon) ScrollToPrevious();
    }
    private void OnArrowUp(object sender, RoutedEventArgs e) => ScrollToPrevious();
    private void OnArrowDown(object sender, RoutedEventArgs e) => ScrollToNext();
    #endregion
    #region Prefetch
    private async void CheckPrefetch()
    {
        if (_current == null || _reachedEnd || _isLoading)
            return;

        // For example, 10 nodes with current index 7 gives 2 ahead, which is at or below 3, so a
        // batch loads.
        int ahead = _nodes.Count - 1 - _current.Index;

        if (ahead <= _prefetchThreshold)
            await LoadMoreAsync();
    }
    #endregion
}
