/*
 * Shows one playlist's songs in a WPF page built entirely in code: a header bound to a shared data
 * context, a toolbar, an info strip and a virtualized list of song rows. ReloadAsync fetches the
 * songs into allSongs, and ApplyFilter derives shown from them by order key and search text and
 * rebuilds the list's items from it. The selection service's state drives the select button's text
 * and the delete-selected button's visibility. Deletions go through the playlist, after which the
 * page either drops rows locally or reloads. PlaylistPageCache keeps one page per playlist id.
 */
using CleanSelectionSystem;
using ELRIBEX.Components;
using ELRIBEX.Components.Data.Playlist.New_2026;
using ELRIBEX.Components.Interfaces;
using ELRIBEX.Components.MusicBoxInterface;
using ELRIBEX.Components.Scripts;
using ELRIBEX.New_2026.PlaylistSystem;
using ELRIBEX.Views.Pages;
using ELRIBEX.Views.Pages.MusicListPage;
using GarmeTo;
using JadShazamAPI.Components.New;
using Lepo.i18n;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;


namespace ELRIBEX.Pages.Playlists;

/// <summary>
/// The page listing one playlist's songs as MusicBox2026_1 rows: header, order and search,
/// selection (remove the selected songs), duplicate removal, delete of one song with the
/// playlist's own confirmation; opening a song passes this page, so details can step through
/// the list shown.
/// </summary>
public class PlaylistPage : LoadablePage, IMusicListPage, IPlaylistable
{
    /// <summary>One page per playlist id, reused on every visit.</summary>
    public static class PlaylistPageCache
    {
        private static readonly Dictionary<string, PlaylistPage> pages = new();

        public static PlaylistPage GetPlaylistPage(INewPlaylist playlist)
        {
            // The lock makes the lookup and the replacement one step, so concurrent callers for
            // the same id get the same page.
            lock (pages)
            {
                // A cached page is reused only when it was built for this very playlist object; a
                // different object with the same id replaces the entry with a new page.
                if (!pages.TryGetValue(playlist.Id, out var page) || !ReferenceEquals(page.playlist, playlist))
                    pages[playlist.Id] = page = new PlaylistPage(playlist);
                return page;
            }
        }

        public static void Remove(string playlistId)
        {
            // After removal, the next GetPlaylistPage call for this id builds a fresh page.
            lock (pages) pages.Remove(playlistId);
        }
    }

    private readonly INewPlaylist playlist;
    private readonly MusicListPageDataContextBase<PlaylistPage> header = new();
    private readonly ItemsControl list = new();
    private readonly SelectionService selection;
    private readonly MusicFilter filter;
    private readonly MusicListPageInfo info = new();
    private readonly TextBox searchBox = new() { MinWidth = 180, Margin = new Thickness(8, 0, 0, 0), VerticalContentAlignment = VerticalAlignment.Center };
    private readonly Button selectButton, deleteSelectedButton, duplicatesButton;
    /// <summary>
    /// Every song from the last load; RemoveMusicBox also edits it in place without a reload.
    /// </summary>
    private List<NewMusic> allSongs = [];
    /// <summary>
    /// allSongs after ordering and search, in row order; GetMusicCount and GetMusicAtIndex read it,
    /// so navigation follows what is on screen.
    /// </summary>
    private List<NewMusic> shown = [];
    /// <summary>
    /// Current order key, replaced by the filter callback set up in the constructor.
    /// </summary>
    private string filterKey = SongListFilter.Order;
    /// <summary>
    /// Latest load; AllItems hands it out instead of fetching again, and GetIsLoaded reports
    /// whether it finished.
    /// </summary>
    private Task<IEnumerable<NewMusic>>? loadTask;

    public event SelectionService.SelectionChangedEventHandler? ItemSelectionChanged;

    public PlaylistPage(INewPlaylist playlist)
    {
        this.playlist = playlist;
        Title = playlist.Title;
        header.Set(this, playlist);
        // The callback stores the chosen key before reapplying, so later reloads keep that order.
        filter = new MusicFilter(GetFilters, f => { filterKey = f.Key; ApplyFilter(); }, _ => 0);
        selection = new SelectionService(list);
        selection.SelectionChanged += OnSelectionChanged;

        selectButton = MakeButton(Translator.String("playlist.page.select"), (_, _) => selection.SetSelectionMode(!selection.IsInSelection));
        deleteSelectedButton = MakeButton(Translator.String("playlist.page.deleteSelected"), async (_, _) => await DeleteSelectedAsync());
        duplicatesButton = MakeButton(Translator.String("playlist.page.removeDuplicates"), async (_, _) => await RemoveDuplicatesAsync());
        // Hidden until OnSelectionChanged finds selected songs in a playlist that can remove them.
        deleteSelectedButton.Visibility = Visibility.Collapsed;
        // Shown only for playlists that implement IMayHaveDuplicates.
        duplicatesButton.Visibility = (playlist is IMayHaveDuplicates).VisibleIfTrue(Visibility.Collapsed);

        var order = new ComboBox { ItemsSource = GetFilters().ToList(), SelectedIndex = 0, MinWidth = 150 };
        // Picking an order goes through filter.SetFilter, which ends in the callback given to
        // MusicFilter.
        order.SelectionChanged += (_, _) => { if (order.SelectedItem is Filter f) filter.SetFilter(f); };
        // Every keystroke rebuilds shown and the list items.
        searchBox.TextChanged += (_, _) => ApplyFilter();

        var toolbar = new WrapPanel { Margin = new Thickness(0, 12, 0, 8) };
        var downloadButton = MakeButton(Translator.String("playlist.page.downloadAll"), (_, _) => Components.Downloads.GlobalDownloadManager.DownloadPlaylist(this));
        var exportButton = MakeButton(Translator.String("playlist.page.export"), async (_, _) => await Components.ExportData.ExportLauncher.Export(this));
        foreach (var element in new UIElement[] { order, searchBox, selectButton, deleteSelectedButton, duplicatesButton, downloadButton, exportButton })
            toolbar.Children.Add(element);

        BuildList();
        var root = new Grid { Margin = new Thickness(16) };
        root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        // The star row gives the list a bounded height; in an Auto row its ScrollViewer would get
        // unlimited height and virtualization would create every row.
        root.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
        AddRow(root, BuildHeader(), 0);
        AddRow(root, toolbar, 1);
        AddRow(root, info, 2);
        AddRow(root, list, 3);
        MainContent.Content = root;

        if (playlist is INotifyPlaylistChanged changing)
            changing.PlaylistChanged += (_, _) => Dispatcher.BeginInvoke(() => _ = ReloadAsync());
        // Runs on every Loaded, including a return to a cached page, so the list reflects the
        // playlist's current content.
        Loaded += async (_, _) => await ReloadAsync();
        Loaded += (_, _) => Discord.SetStatus_Browsing(playlist.Title);
        // The song contexts are shared with other pages, so the selection ends when this page is left.
        Unloaded += (_, _) => selection.ClearSelection();
        KeyDown += OnKeyDown;
    }

    private static void AddRow(Grid grid, UIElement element, int row)
    {
        Grid.SetRow(element, row);
        grid.Children.Add(element);
    }

    private static Button MakeButton(string text, RoutedEventHandler click)
    {
        var button = new Button { Content = text, Margin = new Thickness(8, 0, 0, 0), Padding = new Thickness(10, 4, 10, 4) };
        button.Click += click;
        return button;
    }

    private UIElement BuildHeader()
    {
        var image = new Image { Width = 120, Height = 120, Stretch = Stretch.UniformToFill };
        image.SetBinding(Image.SourceProperty, new Binding(nameof(header.Image)) { Source = header });
        var texts = new StackPanel { Margin = new Thickness(16, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center };
        texts.Children.Add(Bound(nameof(header.Title), 28, FontWeights.SemiBold));
        texts.Children.Add(Bound(nameof(header.Description), 14, FontWeights.Normal));
        texts.Children.Add(Bound(nameof(header.MusicAmountText), 14, FontWeights.Normal));
        var panel = new StackPanel { Orientation = Orientation.Horizontal };
        panel.Children.Add(image);
        panel.Children.Add(texts);
        return panel;
    }

    private TextBlock Bound(string path, double size, FontWeight weight)
    {
        var text = new TextBlock { FontSize = size, FontWeight = weight, TextWrapping = TextWrapping.Wrap };
        text.SetBinding(TextBlock.TextProperty, new Binding(path) { Source = header });
        return text;
    }

    private void BuildList()
    {
        var scroller = new FrameworkElementFactory(typeof(ScrollViewer));
        // Item-based scrolling is needed for the VirtualizingStackPanel to virtualize; with pixel
        // scrolling through the ScrollViewer all rows would be realized.
        scroller.SetValue(ScrollViewer.CanContentScrollProperty, true);
        scroller.AppendChild(new FrameworkElementFactory(typeof(ItemsPresenter)));
        list.Template = new ControlTemplate(typeof(ItemsControl)) { VisualTree = scroller };
        list.ItemsPanel = new ItemsPanelTemplate(new FrameworkElementFactory(typeof(VirtualizingStackPanel)));
        VirtualizingPanel.SetIsVirtualizing(list, true);

        var box = new FrameworkElementFactory(typeof(MusicBox2026_1));
        // An empty binding passes the item itself, a MusicDataContext, to the row.
        box.SetBinding(MusicBox2026_1.MusicDataContextProperty, new Binding());
        box.SetValue(MarginProperty, new Thickness(0, 2, 0, 2));
        box.AddHandler(LoadedEvent, new RoutedEventHandler(OnBoxLoaded));
        box.AddHandler(MouseLeftButtonUpEvent, new MouseButtonEventHandler(OnBoxClicked));
        list.ItemTemplate = new DataTemplate { VisualTree = box };
    }

    private void OnBoxLoaded(object sender, RoutedEventArgs e)
    {
        if (sender is not MusicBox2026_1 box || box.MusicDataContext is not { } context) return;
        // The index is the row's position in the list items, which are built from shown in the
        // same order: the third row gets 2, and GetMusicAtIndex(2) returns shown[2].
        box.SetInfo(this, list.Items.IndexOf(context));
        box.AllowDeleteButton = playlist.IsItemsDeleteable;
        // Loaded can fire more than once for a row, so the handler is removed before adding it to
        // keep exactly one subscription and avoid repeated delete requests.
        box.OnDeleteButtonClick -= OnBoxDelete;
        box.OnDeleteButtonClick += OnBoxDelete;
    }

    private void OnBoxClicked(object sender, MouseButtonEventArgs e)
    {
        // Clicks toggle rows only in selection mode; Handled keeps the click from bubbling
        // further.
        if (!selection.IsInSelection || sender is not MusicBox2026_1 { MusicDataContext: { } context }) return;
        selection.Toggle(context);
        e.Handled = true;
    }

    private void OnBoxDelete(object? sender, EventArgs e)
    {
        if (sender is INewMusicBox box) RequestDelete(box);
    }

    private void OnKeyDown(object sender, KeyEventArgs e)
    {
        // Ctrl+A needs Control alone, so Ctrl+Shift+A does nothing here, and it is skipped while
        // the search box has focus so the text box keeps its own select-all.
        if (e.Key == Key.Escape && selection.IsInSelection) { selection.ClearSelection(); e.Handled = true; }
        else if (e.Key == Key.A && Keyboard.Modifiers == ModifierKeys.Control && !searchBox.IsKeyboardFocused) { selection.SelectAll(); e.Handled = true; }
    }

    private void OnSelectionChanged(ItemsControl itemsControl, bool isInSelection, int selectedCount)
    {
        selectButton.Content = Translator.String(isInSelection ? "playlist.page.selectionDone" : "playlist.page.select");
        // Requires selection mode, at least one selected song, and a playlist that both implements
        // IMusicRemovable and allows deleting items.
        deleteSelectedButton.Visibility = (isInSelection && selectedCount > 0 && playlist is IMusicRemovable && playlist.IsItemsDeleteable).VisibleIfTrue(Visibility.Collapsed);
        // Forwards the same values to listeners of the page's own event.
        ItemSelectionChanged?.Invoke(itemsControl, isInSelection, selectedCount);
    }

    private IEnumerable<Filter> GetFilters() =>
        SongListFilter.Keys.Select(k => new Filter { Key = k, Text = Translator.String("playlist.page.filter." + k) });

    /// <summary>Reads the playlist's songs again and shows them with the current order and search.</summary>
    public async Task ReloadAsync()
    {
        SetLoadingState(true);
        try
        {
            loadTask = playlist.GetAllMusicListAsync();
            allSongs = (await loadTask).ToList();
        }
        catch (Exception ex)
        {
            Debugg.WriteLine($"PlaylistPage {playlist.Id}: could not load the songs: {ex.Message}");
            allSongs = [];
        }
        header.Update();
        ApplyFilter();
        SetLoadingState(false, true);
    }

    private void ApplyFilter()
    {
        shown = SongListFilter.Apply(allSongs, filterKey, searchBox.Text);
        list.ItemsSource = shown.Select(MusicDataContext.FromMusic).ToList();
        // The playlist's own empty text appears only when it has no songs at all; songs hidden by
        // the search get the no-results text instead.
        if (allSongs.Count == 0) SetEmptyText(playlist.Title, playlist.GetEmptyText());
        else if (shown.Count == 0) SetEmptyText("", Translator.String("playlist.page.noResults"));
        else SetEmptyText("", "");
        selection.Raise();
    }

    private async Task DeleteSelectedAsync()
    {
        if (playlist is not IMusicRemovable removable) return;
        // Contexts whose Music is not a NewMusic are dropped, so the count in the confirmation
        // matches what will be removed.
        var selected = selection.SelectedItems.OfType<MusicDataContext>().Select(c => c.Music).OfType<NewMusic>().ToList();
        if (selected.Count == 0) return;
        bool confirmed = false;
        // Only the callback sets confirmed, so any other outcome of the dialog leaves the songs
        // untouched.
        await Components.Dialog.ContentDialog.ShowYesNoAsync(
            Translator.Prepare("playlist.page.deleteSelected.confirmation", selected.Count), () => confirmed = true);
        if (!confirmed) return;
        // Songs are removed one at a time; the reload afterwards shows what the playlist now
        // holds.
        foreach (var music in selected)
            removable.RemoveMusic(music);
        selection.ClearSelection();
        await ReloadAsync();
    }

    private async Task RemoveDuplicatesAsync()
    {
        if (playlist is not IMayHaveDuplicates duplicates) return;
        await duplicates.RemoveDuplicates();
        // Reloads rather than editing allSongs, since which entries were dropped is known only to
        // the playlist.
        await ReloadAsync();
    }

    #region IMusicListPage
    /// <summary>
    /// Before the first load this starts a separate fetch that is not stored in loadTask.
    /// </summary>
    public Task<IEnumerable<NewMusic>> AllItems => loadTask ?? playlist.GetAllMusicListAsync();
    public IEnumerable<IMusicFilter> Filters => [filter];
    public bool IsPlaylistable => true;
    public bool IsInSelection => selection.IsInSelection;

    public INewPlaylist GetPlaylist() => playlist;
    public int GetMusicCount() => shown.Count;

    public Task<NewMusic?> GetMusicAtIndex(int navIndex) =>
        Task.FromResult(navIndex >= 0 && navIndex < shown.Count ? shown[navIndex] : null);

    public void RemoveMusicBox(INewMusicBox musicBox)
    {
        // Removes every entry for which MatchesId is true, then refreshes the header count and the
        // rows.
        allSongs.RemoveAll(m => musicBox.MatchesId(m));
        header.Update();
        ApplyFilter();
    }

    /// <summary>Asks the playlist to delete the box's song (it confirms); the row goes when it did.</summary>
    public async void RequestDelete(INewMusicBox musicBox)
    {
        // Single-row deletes are ignored during selection mode.
        if (!playlist.IsItemsDeleteable || selection.IsInSelection) return;
        // The row is removed only when the playlist reports the delete happened.
        if (await playlist.RequestDeleteItemAsync(musicBox.CurrentMusic))
            RemoveMusicBox(musicBox);
    }
    #endregion

    #region IPlaylistable
    public async Task<IEnumerable<NewMusic>> GetMusicsForIPlaylistable() => await AllItems;
    /// <summary>
    /// False until a load has produced at least one song.
    /// </summary>
    public Task<bool> PlaylistCreateable() => Task.FromResult(allSongs.Count > 0);
    /// <summary>
    /// False before any load has started.
    /// </summary>
    public bool GetIsLoaded() => loadTask?.IsCompleted ?? false;
    public bool GetIsCreatePlaylistEnabled() => true;
    public string GetPlaylistTitle() => playlist.Title;
    public string GetPlaylistDescription() => playlist.Description;
    #endregion
}
