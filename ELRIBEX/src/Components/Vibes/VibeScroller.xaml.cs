/*
 * Shows music previews as a vertical feed of cards, one per track, grouped into batches that each
 * scroll horizontally inside a main vertical scroller. Tracks arrive from an IVibeEnumerable
 * through events and are chained into a linked list of VibeScrollItem nodes that runs across batch
 * boundaries. ScrollTo moves along that list: it animates the scrollers, swaps colors, rebuilds
 * the panel around the new batch and starts the preview through the shared VibePlayer. Keyboard,
 * mouse wheel and arrow buttons all go through ScrollToNext and ScrollToPrevious. The window
 * subscriptions and the Instance property are kept in step with OnNavigatedTo and OnNavigatedFrom.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using JadShazamAPI.Components.New;
using Lepo.i18n;
using ELRIBEX.Components.Animations;
using ELRIBEX.Components.Bindings;
using ELRIBEX.Components.Helpers;
using ELRIBEX.Components.Interfaces;
using ELRIBEX.Components.Scripts;
using SyncedLyric = ELRIBEX.Views.CustomControls.SyncedLyric;

namespace ELRIBEX.Components.Vibes;

public partial class VibeScroller : Page, INavigationAware, INotifyPropertyChanged, IBackgroundImageAnimated, IBackground
{
    /// <summary>
    /// Duration in milliseconds of each vertical scroll animation in ScrollToAnim.
    /// </summary>
    public static readonly int ScrollAnimationSpeed = 350;

    /// <summary>
    /// Set by the constructor and OnNavigatedTo, and cleared by OnNavigatedFrom only if it still
    /// points at this page.
    /// </summary>
    public static VibeScroller Instance { get; private set; }

    private static VibePlayer VibePlayerInstance => VibePlayer.Instance;

    /// <summary>
    /// Ids already added to a batch, used to drop repeats across deliveries; a StaticVibeEnumerable
    /// bypasses it.
    /// </summary>
    private readonly HashSet<string> _alreadySeenIds = [];
    /// <summary>
    /// Total number of tracks shown in the index text; a negative value hides that text.
    /// </summary>
    private int _count = -1;
    /// <summary>
    /// Post-incremented per added item, so the first item gets Index -1 and the next gets 0;
    /// PlayCurrentVibe adds 2 to turn that into a 1-based position.
    /// </summary>
    private int _index = -1;

    private bool _isVibeScrollFocused = true;
    /// <summary>
    /// Batches in arrival order; AddToBatch links each one to its predecessor.
    /// </summary>
    private List<Batch> Batches { get; set; } = [];

    public event PropertyChangedEventHandler PropertyChanged;

    protected void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// Yields the given item and then walks Previous, returning at most depth items; e.g. depth 3
    /// gives the item and up to two earlier ones, and depth 0 or a null start gives nothing.
    /// </summary>
    public static IEnumerable<VibeScrollItem> GetPrevious(VibeScrollItem current, int depth)
    {
        if (depth == 0) yield break;
        if (current == null) yield break;
        yield return current;
        foreach (var i in GetPrevious(current.Previous, depth - 1)) yield return i;
    }

    /// <summary>
    /// Same walk as GetPrevious but along Next.
    /// </summary>
    public static IEnumerable<VibeScrollItem> GetNext(VibeScrollItem current, int depth)
    {
        if (depth == 0) yield break;
        if (current == null) yield break;
        yield return current;
        foreach (var i in GetNext(current.Next, depth - 1)) yield return i;
    }

    public IVibeEnumerable VibeEnumerable { get; private set; }

    /// <summary>
    /// These three lerps receive the current track's colors in OnMusicChanged; SetBrushes binds the
    /// overlay brushes to their Color.
    /// </summary>
    public LerpingColorProp sideGlowColorsLerp { get; private set; } = new() { Seconds = 0.81f };

    public LerpingColorProp BackgroundColorLerp { get; private set; } = new() { Seconds = 0.81f };

    public LerpingColorProp TextColorLerp { get; private set; } = new() { Seconds = 0.81f };

    private SolidColorBrush _fgBrush;

    private SolidColorBrush _bgBrush;

    private Rectangle _rect;

    /// <summary>
    /// Set once the enumerable reports its last vibe; from then on reaching the end shows a
    /// snackbar instead of requesting more.
    /// </summary>
    private bool _loadedLastVibe;
    private bool _isLoadingNewBatch;
    public NewMusic CurrentVibe { get; private set; }
    public bool SizeUpdated { get; private set; }
    public bool IsAddingItems { get; private set; }

    /// <summary>
    /// True while ScrollTo animates; it blocks new scrolls, and wheel input is dropped while it is
    /// set.
    /// </summary>
    private bool _scrolling;
    private VibeScrollItem _currentItem;

    // Reading must not detach the card from its batch panel.
    public VibeUI CurrentVibeUI => _currentItem?.GetUIItem(false);

    /// <summary>
    /// The enumerable handlers are attached before RequestMoreVibes(6), so the first delivery
    /// cannot be missed.
    /// </summary>
    public VibeScroller(IVibeEnumerable musicList, int count = -1)
    {
        InitializeComponent();
        Instance = this;

        _count = count;
        VibeEnumerable = musicList;

        // update index text
        indexText.Visibility = (_count >= 0).VisibleIfTrue();
        // Until a track plays the index reads as position 1; PlayCurrentVibe rewrites it with the
        // real position.
        indexText.Text = $"1/{_count}";

        // reset to no background
        MainWindow.Instance.SetBGImage();

        // listen to play state changes (volume on/off)
        VibePlayState.Instance.PropertyChanged += OnVibePlayStateChanged;

        // initialize with current play state (volume)
        controller.Volume = (float)VibePlayState.Instance.Volume;

        // on play or pause updated, update play state
        controller.OnPlayPauseChanged += (s, e) => VibePlayState.Instance.IsPlaying = controller.IsPlaying;

        // loading state
        MainContent.Visibility = Visibility.Collapsed;
        // The loading panel stays until the first delivery fades it out and fades MainContent in.
        LoadingPanel.Visibility = Visibility.Visible;

        // initialize with static vibes
        InitializeVibeEnumerable();

        // request more vibes in advance
        RequestMoreVibes(6);

        SetBackgroundOverlay();
        // Size tracking is attached only once the page is loaded and is removed again on Unloaded.
        Loaded += VibeScroller_Loaded;
    }

    /// <summary>
    /// Each handler is removed before it is added again, so repeated navigation does not subscribe
    /// them twice.
    /// </summary>
    public void OnNavigatedTo()
    {
        Instance = this;
        _isVibeScrollFocused = true;
        VibePlayState.Instance.PropertyChanged -= OnVibePlayStateChanged;
        VibePlayState.Instance.PropertyChanged += OnVibePlayStateChanged;
        // Picks up a volume changed while the page was left and the handler was detached.
        controller.Volume = (float)VibePlayState.Instance.Volume;
        MainWindow.Instance.KeyDown -= Page_KeyDown;
        MainWindow.Instance.KeyDown += Page_KeyDown;
        MainWindow.Instance.SizeChanged += Instance_SizeChanged;
        MainWindow.Instance.StateChanged += Instance_SizeChanged;

        // On a return visit the cards already exist; OnNavigatedFrom disposed the player, so the
        // position is restored and the current preview is started again.
        if (panel.Children.Count > 0)
        {
            //refresh playing state on navigate back
            ScrollToCurrent();
            PlayCurrentVibe();
        }

        SetBackgroundOverlay();
    }

    /// <summary>
    /// Detaches the page from the window and from the shared play state and disposes the shared
    /// player.
    /// </summary>
    public void OnNavigatedFrom()
    {
        if (Instance == this)
            Instance = null;
        _isVibeScrollFocused = false;
        // A left page must not toggle the shared player when the play state changes.
        VibePlayState.Instance.PropertyChanged -= OnVibePlayStateChanged;

        VibePlayerInstance.Dispose();
        MainWindow.Instance.KeyDown -= Page_KeyDown;
        MainWindow.Instance.SizeChanged -= Instance_SizeChanged;
        MainWindow.Instance.StateChanged -= Instance_SizeChanged;
    }

    /// <summary>
    /// Hooks the page's own size changes while it is in the visual tree.
    /// </summary>
    private void VibeScroller_Loaded(object sender, RoutedEventArgs e)
    {
        SizeChanged += Instance_SizeChanged;
        Unloaded += VibeScroller_Unloaded;
    }

    private void VibeScroller_Unloaded(object sender, RoutedEventArgs e)
    {
        SizeChanged -= Instance_SizeChanged;
    }

    /// <summary>
    ///     initializes one track to show so it doesn't look empty
    ///     request more tracks to fill our fiels (batch)
    ///     listen for when track is changed
    ///     listen to missing tracks that will be loaded
    /// </summary>
    private void InitializeVibeEnumerable()
    {
        // INITIALIZE

        var isInitial = true;
        // Each delivery drops tracks with no id and already-seen ids, appends what is left as one
        // new batch and hides the loading ring; the captured isInitial flag makes only the first
        // delivery reveal the content and select the first item.
        VibeEnumerable.OnGotNewItems += items =>
        {
            var newMusic = new List<NewMusic>();
            foreach (var music in items)
            {
                if (string.IsNullOrEmpty(music.Id)) continue;

                //if our enumerable is a static enumerable we skip this because we should play the same vibe as many times
                if (VibeEnumerable is not StaticVibeEnumerable && !_alreadySeenIds.Add(music.Id)) continue;
                newMusic.Add(music);
            }

            AddToBatch(newMusic);

            GettingNewEnd();

            // If the first delivery was empty, no batch exists, _currentItem stays null and
            // ScrollTo(null) falls through to RequestMoreVibes.
            if (isInitial)
            {
                Dispatcher.Invoke(() =>
                {
                    FadeAnimation.FadeOut(LoadingPanel, 200, 1f, Visibility.Collapsed, () =>
                    {
                        LoadingPanel.IsHitTestVisible = false;
                    });
                    FadeAnimation.FadeIn(MainContent);

                    _currentItem = Batches.FirstOrDefault()?.First;
                    ScrollTo(_currentItem);
                });
                isInitial = false;
            }
        };

        // GET NEW VIBES

        VibeEnumerable.NewBatchLoadStart += GettingNewStart;

        // The end signal also ends the loading state, so the ring is hidden even when no new items
        // come.
        VibeEnumerable.OnLoadLastVibe += () =>
        {
            GettingNewEnd();
            _loadedLastVibe = true;
        };
    }

    /// <summary>
    /// Wraps the callback-based ScrollToAnim in a Task that completes when the animation ends.
    /// </summary>
    public static async Task ScrollToAnimAsync(ScrollViewer scrollViewer, double desiredOffset)
    {
        var taskSource = new TaskCompletionSource();
        ScrollToAnim(scrollViewer, desiredOffset, () => taskSource.TrySetResult());
        await taskSource.Task;
    }

    public static void ScrollToAnim(ScrollViewer scrollViewer, double desiredOffset, Action OnScrollComplete)
    {
        // Offsets within 0.1 of the target need no animation; the callback runs at once.
        if (Math.Abs(scrollViewer.VerticalOffset - desiredOffset) < 0.1)
        {
            OnScrollComplete?.Invoke();
            return;
        }

        var verticalAnimation = new DoubleAnimation
        {
            From = scrollViewer.VerticalOffset,
            To = desiredOffset,
            Duration = TimeSpan.FromMilliseconds(ScrollAnimationSpeed),
            EasingFunction = new CubicEase { EasingMode = EasingMode.EaseInOut }
        };

        RenderOptions.SetBitmapScalingMode(scrollViewer, BitmapScalingMode.HighQuality);

        var animation = new Storyboard();
        animation.Children.Add(verticalAnimation);
        Storyboard.SetTarget(verticalAnimation, scrollViewer);
        // Animates an attached property of SyncedLyric.ScrollViewerBehavior because
        // ScrollViewer.VerticalOffset is read-only in WPF.
        Storyboard.SetTargetProperty(verticalAnimation,
            new PropertyPath(SyncedLyric.ScrollViewerBehavior.VerticalOffsetProperty));
        animation.Completed += (s, e) =>
        {
            // Sets the exact target offset when the storyboard finishes, then reports completion.
            scrollViewer.ScrollToVerticalOffset(desiredOffset);
            OnScrollComplete?.Invoke();
        };

        animation.Begin();
    }


    /// <summary>
    /// Creates each brush once, binding its Color to the matching lerp so later color changes flow
    /// into the overlay without new brushes.
    /// </summary>
    private void SetBrushes()
    {
        if (_fgBrush == null)
        {
            _fgBrush = new SolidColorBrush();
            BindingOperations.SetBinding(
                _fgBrush,
                SolidColorBrush.ColorProperty,
                BindingBuilder.Create(
                    nameof(LerpingColorProp.Color),
                    TextColorLerp)
            );
        }

        if (_bgBrush == null)
        {
            _bgBrush = new SolidColorBrush();

            BindingOperations.SetBinding(
                _bgBrush,
                SolidColorBrush.ColorProperty,
                BindingBuilder.Create(
                    nameof(LerpingColorProp.Color),
                    BackgroundColorLerp)
            );
        }

        // Freeze immutable brushes for better performance
        if (_fgBrush.CanFreeze)
            _fgBrush.Freeze();

        if (_bgBrush.CanFreeze)
            _bgBrush.Freeze();
    }

    /// <summary>
    /// Puts a rectangle filled with the background brush at 46% opacity over the window background,
    /// and colors the title bar from the lerps' target colors rather than the in-between ones.
    /// </summary>
    private void SetBackgroundOverlay()
    {
        SetBrushes();
        _rect ??= new Rectangle();

        _rect.Fill = _bgBrush;
        _rect.Opacity = 0.46;

        // Set the MainWindow background overlay
        MainWindow.Instance.SetBackgroundOverlay(_rect);
        MainWindow.Instance.TitleBarColor(TextColorLerp.TargetColor.ToBrush(), BackgroundColorLerp.TargetColor.ToBrush());
    }
    
    /// <summary>
    /// Image loads can finish after the user has moved on or left the page; only the image of the
    /// track that is still current is passed on to the window.
    /// </summary>
    private void OnImageLoad(NewMusic music, ImageSource source)
    {
        if (!_isVibeScrollFocused) return;
        if (music == null || !music.MatchesId(CurrentVibe)) return;

        _setBGImage?.Invoke(source);
    }
    
    private Action<ImageSource> _setBGImage;

    /// <summary>
    /// Moves the final-image subscription from the old track to the new one, so a late image of the
    /// old track does not reach OnImageLoad, then sets the lerp colors to the new track's colors.
    /// </summary>
    private void OnMusicChanged(NewMusic music)
    {
        if (CurrentVibe != null)
        {
            var currentContext = MusicDataContext.Get(CurrentVibe.Id);
            currentContext?.HighImageLoader.RemoveOnFinalImageLoaded(OnImageLoad);
        }
        
        CurrentVibe = music;
        
        if (CurrentVibe != null)
        {
            MusicDataContext newMusic = MusicDataContext.Get(CurrentVibe.Id);
            newMusic.HighImageLoader.OnFinalImageLoaded(OnImageLoad);
            TextColorLerp.Color = newMusic.TextColor1;
            sideGlowColorsLerp.Color = newMusic.TextColor1;
            BackgroundColorLerp.Color = newMusic.BackgroundColor;
        }
    }

    /// <summary>
    /// Loads the preview for the given card and plays it only if that card is still the current one
    /// when loading is done.
    /// </summary>
    private async Task Play(VibeUI vibe)
    {
        if (vibe == null) return;
        if (vibe.MusicDataContext.Music == null) return;

        // Three outcomes: null when no preview URL exists even after filling in the track's data,
        // otherwise the result of SetNewVibeAsync, where false is treated as a connection problem.
        var hasInternet = await Task.Run<bool?>(async () =>
        {
            if (string.IsNullOrEmpty(vibe.MusicDataContext.Music?.PreviewAudio))
                await vibe.MusicDataContext.Music.FillInformationAsync();
            if (string.IsNullOrEmpty(vibe.MusicDataContext.Music?.PreviewAudio)) 
                return null;
            var result = await VibePlayerInstance.SetNewVibeAsync(vibe.MusicDataContext.Music?.PreviewAudio);
            return result;
        });
        
        if (!hasInternet.HasValue) return;

        if (hasInternet == false)
        {
            MainWindow.Instance.ShowCheckInternetConnection();
        }
        else
        {
            // The user may have scrolled on or left the page during the await; a stale card does
            // not start, and a left page also stops the player.
            if (CurrentVibeUI != vibe || !_isVibeScrollFocused)
            {
                if (!_isVibeScrollFocused)
                    VibePlayerInstance?.Stop();
                return;
            }

            Dispatcher.Invoke(() =>
            {
                OnMusicChanged(vibe.MusicDataContext.Music);
                vibe.MusicDataContext.UpdateColors();

                controller.progressBar = vibe.GetProgressBar();
                controller.Set(() => VibePlayerInstance);

                // Restarts from the beginning even if the player held a position from an earlier
                // visit.
                VibePlayerInstance.JumpToSecond(0);
                controller.Play();
                
                vibe.OnStartView();
            });
        }
    }

    /// <summary>
    /// Refreshes the overlay, starts playback in the background without waiting, and updates the
    /// position text.
    /// </summary>
    private void PlayCurrentVibe()
    {
        SetBackgroundOverlay();
        _ = Task.Run(() => Play(CurrentVibeUI));

        if (_currentItem != null && _count >= 0)
        {
            // Index -1 on the first item gives 1, so with 20 tracks the text reads "1/20"; the
            // fifth item has Index 3 and reads "5/20".
            var index = _currentItem.Index + 2;
            indexText.Visibility = (index >= 0).VisibleIfTrue();
            indexText.Text = $"{index}/{_count}";
        }
    }

    /// <summary>
    /// Applies shared volume changes, and toggles playback only when the shared flag and the
    /// controller disagree, which keeps the write-back from OnPlayPauseChanged from toggling again.
    /// </summary>
    private void OnVibePlayStateChanged(object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(VibePlayState.Instance.Volume))
        {
            controller.Volume = (float)VibePlayState.Instance.Volume;
        }
        else if (e.PropertyName == nameof(VibePlayState.Instance.IsPlaying))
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

    internal void RequestPause()
    {
        controller.Pause();
    }

    /// <summary>
    ///     calls the IVibeEnumerable to get more vibes so our batch wont run out of vibes
    /// </summary>
    private void RequestMoreVibes(int amount = 5)
    {
        VibeEnumerable.RequestMoreVibes(amount);
    }

    /// <summary>
    /// Turns one delivery into a batch: items are chained in order, and the batch's first item is
    /// joined to the previous batch's last item so Next and Previous cross batch boundaries.
    /// </summary>
    private void AddToBatch(List<NewMusic> list)
    {
        if (list.Count == 0) return;

        var items = new List<VibeScrollItem>();
        for (var i = 0; i < list.Count; i++)
        {
            var music = list[i];
            var previous = items.Count > 0 ? items[^1] : null;
            VibeScrollItem item = new(music, previous) { Index = _index++ };

            previous?.Next = item;
            items.Add(item);
        }

        // The list cannot be empty here because empty input returns early.
        var batch = new Batch(items.First()) { Previous = Batches.Count > 0 ? Batches[^1] : null };

        if (batch.Previous != null)
        {
            batch.Previous.Next = batch;
            batch.First.Previous = batch.Previous.Last;
            batch.Previous.Last.Next = batch.First;
        }

        Batches.Add(batch);
    }

    /// <summary>
    /// Clears the loading flag and fades out the ring; it can be called off the UI thread, so the
    /// fade is dispatched.
    /// </summary>
    private void GettingNewEnd()
    {
        _isLoadingNewBatch = false;
        Dispatcher.Invoke(() => { FadeAnimation.FadeOut(loadingNextBatchRing); });
    }

    private void GettingNewStart()
    {
        // read by ScrollTo so scrolls at the end while a batch loads request no more batches
        _isLoadingNewBatch = true;
        Dispatcher.Invoke(() => { FadeAnimation.FadeIn(loadingNextBatchRing); });
    }

    private void ScrollToNext()
    {
        ScrollTo(_currentItem?.Next);
    }

    private void ScrollToPrevious()
    {
        ScrollTo(_currentItem?.Previous);
    }

    /// <summary>
    ///     changes to the desired item
    ///     animates the vertical scroll
    ///     scrolls the horizontal scrollviewers that contain an item each
    ///     updates the new colors and glows
    ///     plays the vibe preview
    ///     unloads 2 batches back and 2 forward
    /// </summary>
    /// <param name="item"></param>
    private async void ScrollTo(VibeScrollItem item)
    {
        // No item in that direction: nothing while a batch is loading, the end snackbar after the
        // last vibe, a request when the current batch is the newest one, and otherwise a panel
        // rebuild.
        if (item == null)
        {
            if (_isLoadingNewBatch) return;
            if (_loadedLastVibe)
            {
                ShowLastReachedSnackbar();
            }
            else if (_currentItem?.ParentBatch?.Next == null)
            {
                RequestMoreVibes();
            }
            else
            {
                CreateCurrentBatch();
            }

            return;
        }

        // Reselecting the current item only rebuilds and replays when the panel holds fewer than
        // two batch scrollers.
        if (_currentItem == item)
        {
            if (panel.Children.Count < 2)
            {
                CreateCurrentBatch();
                PlayCurrentVibe();
            }

            return;
        }

        if (_scrolling) return;

        // Colors switch before the animation starts, so the background changes while the scroll
        // runs.
        OnMusicChanged(item.GetUIItem(false).MusicDataContext.Music);

        // Fades the running preview to silence before the next one is loaded.
        VibePlayerInstance.Fade(VibePlayerInstance.Volume, 0, 0.2f);

        _scrolling = true;
        MainScroller.Padding = new Thickness(10, 0, 10, 0);

        Task scrollTask = null;
        // When crossing batches, the old batch's horizontal position is fixed and the target
        // offset is measured on the current layout; the main scroller is then snapped to the old
        // batch and animated from there.
        if (_currentItem != null && _currentItem?.ParentBatch != item.ParentBatch)
        {
            _currentItem.ParentBatch.ScrollToCurrent(_currentItem);
            var offset = CalculateOffset(item.ParentBatch);
            ScrollToCurrent();
            scrollTask = ScrollToAnimAsync(MainScroller, offset);
        }

        _currentItem = item;
        var itemScrollTask = item.ParentBatch?.ScrollToAsync(_currentItem);

        //if last batch request more
        if (item.ParentBatch?.Next == null)
        {
            // In the newest batch, either warn at the last item once the source is exhausted or
            // request more ahead of time.
            if (_loadedLastVibe)
            {
                if (item.Next == null)
                    ShowLastReachedSnackbar();
            }
            else
            {
                RequestMoreVibes();
            }
        }

        // Waits for both the vertical and the horizontal animation; a missing one counts as
        // already done.
        await Task.WhenAll(
            scrollTask ?? Task.FromResult(true),
            itemScrollTask ?? Task.FromResult(true)
        );

        // Tells bindings the current card changed once the animations are done.
        NotifyPropertyChanged(nameof(CurrentVibeUI));
        NotifyPropertyChanged(nameof(MusicDataContext));
        CurrentVibeUI?.MusicDataContext.UpdateColors();

        // Rebuilds the panel around the new batch only after the scroll, since rebuilding changes
        // the offsets the animation used.
        CreateCurrentBatch();
        PlayCurrentVibe();

        // Cleared last, so input during the rebuild and the playback start is still ignored.
        _scrolling = false;
    }


    private void CreateCurrentBatch()
    {
        CreateCurrentBatch(_currentItem);
    }

    /// <summary>
    /// Rebuilds the panel with at most three batch scrollers (previous, current, next) and unloads
    /// batches two steps away, so only a window of cards stays realized.
    /// </summary>
    private void CreateCurrentBatch(VibeScrollItem item, int bufferBefore = 2, int bufferAfter = 2)
    {
        // Calls from other threads re-enter on the UI thread with the same arguments.
        if (!Dispatcher.CheckAccess())
        {
            Dispatcher.Invoke(() => { CreateCurrentBatch(item, bufferBefore, bufferAfter); });
            return;
        }

        if (item == null)
            return;

        // clear whole stack panel
        panel.Children.Clear();
        // While set, HandleScrollChanged treats scroll input as noise caused by the layout change.
        IsAddingItems = true;

        //unload old batches!
        item.ParentBatch?.Previous?.Previous?.Unload();
        item.ParentBatch?.Next?.Next?.Unload();

        //add only the current items
        if (item.ParentBatch?.Previous != null)
            panel.Children.Add(item.ParentBatch?.Previous.GetScrollerElement(true));
        if (item.ParentBatch != null)
            panel.Children.Add(item.ParentBatch.GetScrollerElement(true));
        if (item.ParentBatch?.Next != null)
            panel.Children.Add(item.ParentBatch.Next.GetScrollerElement(true));

        IsAddingItems = false;

        ScrollToCurrent();
    }

    /// <summary>
    /// Sums the rendered heights of the panel children above the given batch's scroller; e.g. a
    /// previous batch 700 high puts the current batch at 700. A batch not in the panel gets the
    /// full height, and null gets 0.
    /// </summary>
    private double CalculateOffset(Batch item)
    {
        var offset = 0d;
        if (item == null)
            return offset;

        foreach (var child in panel.Children)
        {
            if (child is Batch.BatchScrollViewer scrollerItem && scrollerItem.Batch == item) return offset;

            if (child is UIElement element) offset += element.RenderSize.Height;
        }

        return offset;
    }

    /// <summary>
    /// Snaps the main scroller to the current batch with no animation and lets that batch align its
    /// current item.
    /// </summary>
    private void ScrollToCurrent()
    {
        if (!Dispatcher.CheckAccess())
        {
            Dispatcher.Invoke(ScrollToCurrent);
            return;
        }

        var offset = CalculateOffset(_currentItem?.ParentBatch);

        MainScroller.ScrollToVerticalOffset(offset);
        _currentItem?.ParentBatch?.ScrollToCurrent();
    }

    /// <summary>
    /// Down and Up step through items and Space toggles playback; any other key stays unhandled and
    /// only re-snaps the view.
    /// </summary>
    private void Page_KeyDown(object sender, KeyEventArgs e)
    {
        e.Handled = true;
        if (e.Key == Key.Down)
            ScrollToNext();
        else if (e.Key == Key.Up)
            ScrollToPrevious();
        else if (e.Key == Key.Space)
            controller.PlayPause();
        else
        {
            e.Handled = false;
            ScrollToCurrent();
        }
    }

    /// <summary>
    /// One downward wheel notch has a Delta of -120, so the negated value 120 exceeds Eps and moves
    /// to the next item; input during a scroll is dropped.
    /// </summary>
    private void scroller_MouseWheel(object sender, MouseWheelEventArgs e)
    {
        e.Handled = true;
        if (!_scrolling)
            HandleScrollChanged(-e.Delta);
    }

    /// <summary>
    /// Outside an animation, any scroll the user or layout causes is pulled back to the current
    /// batch.
    /// </summary>
    private void scroller_ScrollChanged(object sender, ScrollChangedEventArgs e)
    {
        if (!_scrolling) ScrollToCurrent();

        e.Handled = true;
    }

    /// <summary>
    /// A zero change, or one caused by adding items or resizing, resets the flags instead of
    /// moving; otherwise the sign chooses the direction once the change is beyond Eps.
    /// </summary>
    private void HandleScrollChanged(float verticalChange)
    {
        if (verticalChange == 0 || IsAddingItems || SizeUpdated)
        {
            _scrolling = false;
            SizeUpdated = false;
        }
        else if (verticalChange > Eps)
        {
            ScrollToNext();
        }
        else if (verticalChange < -Eps)
        {
            ScrollToPrevious();
        }
    }

    private void ArrowUp(object sender, RoutedEventArgs e)
    {
        ScrollToPrevious();
    }

    private void ArrowDown(object sender, RoutedEventArgs e)
    {
        ScrollToNext();
    }

    /// <summary>
    /// Minimum wheel change, in Delta units, needed to move one item; smaller changes are ignored.
    /// </summary>
    private static readonly float Eps = 80;

    /// <summary>
    /// Marks the next scroll input as caused by the resize and keeps the current batch aligned
    /// after the layout changes.
    /// </summary>
    private void Instance_SizeChanged(object sender, EventArgs e)
    {
        SizeUpdated = true;
        ScrollToCurrent();
    }

    /// <summary>
    /// Runs through App.RunOnUIAction because callers may not be on the UI thread.
    /// </summary>
    private void ShowLastReachedSnackbar()
    {
        App.RunOnUIAction(() => MainWindow.Instance.ShowSnackBar(
            message: Translator.String("vibez.end.message"),
            title: Translator.String("vibez.reachedEnd")));
    }

    /// <summary>
    /// Stores the window's callback for setting the background image; OnImageLoad uses it once the
    /// current track's final image is loaded.
    /// </summary>
    public void OnBackgroundImageLoaded(Action<ImageSource> setBGImage)
    {
        _setBGImage = setBGImage;
    }
}
