/*
 * Displays playlist categories on a WPF page and keeps them in step with adds, removes and
 * updates. LibraryPageBase loads categories once from an optional loader on its first Loaded.
 * Alongside the bound Categories collection it keeps two dictionaries: one from category title to
 * category, and one from playlist Id to that playlist and its category. Public mutators hop onto
 * the page's dispatcher, route through AddCategoryInternal or AddPlaylistToCategoryInternal, and
 * then refresh the empty-state panel. LibraryPage is a lazily created single instance whose nested
 * loader builds fixed categories plus a user-playlist category that is filled by a background
 * fetch and by playlist add/delete events.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Lepo.i18n;
using ELRIBEX.Components.Data.Playlist.New_2026;
using ELRIBEX.New_2026.MRA_Playlists;
using ELRIBEX.New_2026.PlaylistSystem;
using ELRIBEX.New_2026.PlaylistSystem.Loaders;
using ELRIBEX.Views.CustomControls;
using Wpf.Ui.Behaviors;

namespace ELRIBEX.Views.Pages.New_2026
{
    /// <summary>
    /// Interaction logic for LibraryPage.xaml
    /// </summary>
    public partial class LibraryPageBase : System.Windows.Controls.Page
    {
        /// <summary>
        /// May be null, which is the constructor's default; the page then shows only what the
        /// public methods add.
        /// </summary>
        readonly ILibraryLoader _loader;
        /// <summary>
        /// Bound as ItemsHost's source, so as a WPF-bound collection it is changed on the UI thread
        /// only; the public mutators dispatch for this reason.
        /// </summary>
        public ObservableCollection<PlaylistCategory> Categories { get; } = new();
        /// <summary>
        /// Set before the first await so the initial load runs at most once, even if it is
        /// triggered twice.
        /// </summary>
        private bool _isInitialized = false;
        public LibraryPageBase(ILibraryLoader? loader = null)
        {
            // Must run first so the named elements ItemsHost, MainScrollViewer, LoadingIndicator
            // and EmptyState exist before they are touched.
            InitializeComponent();
            _loader = loader;
            ItemsHost.ItemsSource = Categories;
            SmoothScrollBehavior.SetIsEnabled(MainScrollViewer, true);
            this.Loaded += OnPageLoaded;
        }

        private void OnPageLoaded(object sender, RoutedEventArgs e)
        {
            
            // Loaded can fire again when the page is re-shown; unsubscribing keeps loading from
            // restarting.
            this.Loaded -= OnPageLoaded;
            if (!_isInitialized)
            {
                _ = LoadInitialPlaylistsAsync();
            }
        }
        private async Task LoadInitialPlaylistsAsync()
        {
            if (_isInitialized) return;
            // With no loader, the page is marked initialized without showing the loading indicator
            // or calling UpdateEmptyState.
            if (_loader is null)
            {
                _isInitialized = true;
                return;
            }
            
            _isInitialized = true;
            
            // Show loading indicator
            LoadingIndicator.Visibility = Visibility.Visible;
            EmptyState.Visibility = Visibility.Collapsed;
            
            try
            {
                // ConfigureAwait(true) resumes on the UI thread, which the Categories and
                // visibility changes below require.
                var categories = await _loader.LoadInitialAsync().ConfigureAwait(true);
                // A null result leaves any existing categories in place; a non-null one replaces
                // them and rebuilds both lookups.
                if (categories is not null)
                {
                    Categories.Clear();
                    _playlistLookup.Clear();
                    _categoryLookup.Clear();
                    foreach (var category in categories)
                    {
                        AddCategoryInternal(category);
                    }
                }
            }
            catch (Exception)
            {
                // Silently ignore playlist loading errors to avoid interrupting page load
            }
            finally
            {
                // Hide loading indicator
                LoadingIndicator.Visibility = Visibility.Collapsed;
                // Runs after both success and a swallowed failure, so a failed load shows the
                // empty state if no category has playlists.
                UpdateEmptyState();
            }
        }

        private void PlaylistItem_Loaded(object sender, RoutedEventArgs e)
        {
            // The template assigns the playlist as DataContext; a sender or context of another
            // type is ignored.
            if (sender is PlaylistItemV2 item &&
                item.DataContext is INewPlaylist playlist)
            {
                item.Set(playlist);
            }
        }

        private void CategoryHeader_Loaded(object sender, RoutedEventArgs e)
        {
            // Same pattern as PlaylistItem_Loaded, but for category headers.
            if (sender is PlaylistCategoryHeader header &&
                header.DataContext is PlaylistCategory category)
            {
                header.SetCategory(category);
            }
        }

        // Invariant: Each playlist must exist in only one category, and each playlist must have a unique ID for lookup purposes.
        // This allows for efficient lookups and prevents duplication of playlists across categories.
        readonly Dictionary<string, (PlaylistCategory category, INewPlaylist playlist)> _playlistLookup = new();
        /// <summary>
        /// Keyed by Title, so two categories with the same title cannot coexist; a later one
        /// replaces the earlier one.
        /// </summary>
        readonly Dictionary<string, PlaylistCategory> _categoryLookup = new();
        /// <summary>
        /// Adds a category or replaces one by title. Example: if "Discovery" already holds
        /// playlists a and b, their Ids are dropped from _playlistLookup and the old category
        /// leaves Categories; then the new one is appended and its playlists are indexed. Null
        /// categories and empty titles are ignored. Playlists with an empty Id are displayed but
        /// not indexed, so RemovePlaylist and UpdatePlaylist cannot reach them.
        /// </summary>
        private void AddCategoryInternal(PlaylistCategory category)
        {
            if (category is null || string.IsNullOrEmpty(category.Title))
                return;

            if (_categoryLookup.TryGetValue(category.Title, out var existingCategory))
            {
                foreach (var existingPlaylist in existingCategory.Playlists)
                {
                    if (!string.IsNullOrEmpty(existingPlaylist.Id))
                    {
                        _playlistLookup.Remove(existingPlaylist.Id);
                    }
                }
                // A replaced category moves to the end of the list instead of keeping its
                // position.
                Categories.Remove(existingCategory);
            }

            Categories.Add(category);
            _categoryLookup[category.Title] = category;

            foreach (var playlist in category.Playlists)
            {
                if (!string.IsNullOrEmpty(playlist.Id))
                {
                    // The indexer overwrites, so if the same Id appears in two categories, the
                    // lookup points at the one added last.
                    _playlistLookup[playlist.Id] = (category, playlist);
                }
            }
        }
        /// <summary>
        /// This and every public mutator below return at once and apply their change later on the
        /// page's dispatcher at Normal priority. They can therefore be called from any thread, but
        /// the change is not yet visible when the call returns.
        /// </summary>
        public void AddCategory(PlaylistCategory category)
        {
            if (category is null)
                return;

            Dispatcher.BeginInvoke(new Action(() =>
            {
                AddCategoryInternal(category);
                UpdateEmptyState();
            }), System.Windows.Threading.DispatcherPriority.Normal);
        }
        public void RemoveCategory(string categoryTitle)
        {
            if (string.IsNullOrEmpty(categoryTitle))
                return;

            Dispatcher.BeginInvoke(new Action(() =>
            {
                // An unknown title is a no-op and leaves the empty state as it was.
                if (_categoryLookup.TryGetValue(categoryTitle, out var category))
                {
                    foreach (var playlist in category.Playlists)
                    {
                        if (!string.IsNullOrEmpty(playlist.Id))
                        {
                            _playlistLookup.Remove(playlist.Id);
                        }
                    }
                    Categories.Remove(category);
                    _categoryLookup.Remove(categoryTitle);
                    UpdateEmptyState();
                }
            }), System.Windows.Threading.DispatcherPriority.Normal);
        }
        /// <summary>
        /// Puts a playlist into the named category, creating that category with hasViewMore if the
        /// title is new. Example: with "p1" indexed under "A" and a call for "B", the playlist is
        /// removed from A's list, added to B, and the lookup then maps "p1" to B. Playlists without
        /// an Id are ignored entirely.
        /// </summary>
        private void AddPlaylistToCategoryInternal(INewPlaylist playlist, string categoryTitle)
        {
            if (playlist is null || string.IsNullOrEmpty(categoryTitle) || string.IsNullOrEmpty(playlist.Id))
                return;

            if (!_categoryLookup.TryGetValue(categoryTitle, out var category))
            {
                category = new PlaylistCategory(categoryTitle, Enumerable.Empty<INewPlaylist>(), hasViewMore: true);
                AddCategoryInternal(category);
            }

            if (_playlistLookup.TryGetValue(playlist.Id, out var existingEntry))
            {
                // Also runs when the old and new category are the same, so the playlist is removed
                // first and then re-added by AddPlaylist.
                existingEntry.category.Playlists.Remove(playlist);
            }

            category.AddPlaylist(playlist);
            _playlistLookup[playlist.Id] = (category, playlist);
        }
        public void AddPlaylistToCategory(INewPlaylist playlist, string categoryTitle)
        {
            if (playlist is null || string.IsNullOrEmpty(categoryTitle))
                return;

            Dispatcher.BeginInvoke(new Action(() =>
            {
                AddPlaylistToCategoryInternal(playlist, categoryTitle);
                UpdateEmptyState();
            }), System.Windows.Threading.DispatcherPriority.Normal);
        }
        /// <summary>
        /// Targets the first category in display order and creates one titled "Playlists" when
        /// there is none; that default title is a fixed literal, not a translated string.
        /// </summary>
        public void AddPlaylist(INewPlaylist playlist)
        {
            if (playlist is null)
                return;

            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (Categories.Count == 0)
                {
                    var defaultCategory = new PlaylistCategory("Playlists", Enumerable.Empty<INewPlaylist>(), hasViewMore: true);
                    AddCategoryInternal(defaultCategory);
                }

                var category = Categories[0];
                AddPlaylistToCategoryInternal(playlist, category.Title);
                UpdateEmptyState();
            }), System.Windows.Threading.DispatcherPriority.Normal);
        }
        public void RemovePlaylist(INewPlaylist playlist)
        {
            if (playlist is null)
                return;

            // Delegates by Id; a playlist with an empty Id is skipped by the overload.
            RemovePlaylist(playlist.Id);
        }
        /// <summary>
        /// Resolves through the Id lookup only, so an unknown or unindexed Id changes nothing,
        /// including the empty state.
        /// </summary>
        public void RemovePlaylist(string playlistId )
        {
            if (string.IsNullOrEmpty(playlistId))
                return;

            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (_playlistLookup.TryGetValue(playlistId, out var entry))
                {
                    entry.category.Playlists.Remove(entry.playlist);
                    _playlistLookup.Remove(playlistId);
                    UpdateEmptyState();
                }
            }), System.Windows.Threading.DispatcherPriority.Normal);
        }
        /// <summary>
        /// A known Id is replaced at its current index in the same category, so it keeps its
        /// position. An unknown Id is added to the first category, as AddPlaylist does.
        /// </summary>
        public void UpdatePlaylist(INewPlaylist playlist)
        {
            if (playlist is null || string.IsNullOrEmpty(playlist.Id))
                return;

            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (_playlistLookup.TryGetValue(playlist.Id, out var entry))
                {
                    // Update in the same category
                    var index = entry.category.Playlists.IndexOf(entry.playlist);
                    // If the indexed object is no longer in the list, nothing is replaced and the
                    // lookup is left as it is.
                    if (index >= 0)
                    {
                        entry.category.Playlists[index] = playlist;
                        _playlistLookup[playlist.Id] = (entry.category, playlist);
                    }
                }
                else
                {
                    // Playlist not found, add it to first category or create default
                    if (Categories.Count == 0)
                    {
                        var defaultCategory = new PlaylistCategory("Playlists", Enumerable.Empty<INewPlaylist>(), hasViewMore: true);
                        AddCategoryInternal(defaultCategory);
                    }
                    AddPlaylistToCategoryInternal(playlist, Categories[0].Title);
                }
                UpdateEmptyState();
            }), System.Windows.Threading.DispatcherPriority.Normal);
        }
        /// <summary>
        /// Replaces everything: it clears the collection and both lookups, then re-adds the valid
        /// categories in order. Where titles repeat, only the last category with that title
        /// survives.
        /// </summary>
        public void SetCategories(IEnumerable<PlaylistCategory> categories)
        {
            if (categories is null)
                return;

            Dispatcher.BeginInvoke(new Action(() =>
            {
                Categories.Clear();
                _playlistLookup.Clear();
                _categoryLookup.Clear();

                foreach (var category in categories)
                {
                    if (category is not null && !string.IsNullOrEmpty(category.Title))
                    {
                        AddCategoryInternal(category);
                    }
                }
                UpdateEmptyState();
            }), System.Windows.Threading.DispatcherPriority.Normal);
        }
        private void UpdateEmptyState()
        {
            // Counts playlists, not categories. Example: two categories that each hold zero
            // playlists still make EmptyState visible.
            var hasPlaylists = Categories.Any(c => c.Playlists.Count > 0);
            EmptyState.Visibility = hasPlaylists ? Visibility.Collapsed : Visibility.Visible;
        }
    }
    public class LibraryPage : LibraryPageBase, Components.IIsSamePage
    {
        private static LibraryPage? _instance;

        /// <summary>
        /// Creation is lazy and unsynchronized, and the constructor builds WPF elements, so first
        /// access has to happen on the UI thread.
        /// </summary>
        public static LibraryPage Instance => _instance ??= new LibraryPage();
        private LibraryPage() : base(new LibraryPageLoader())
        {
            // Runs on every Loaded, unlike the base handler, which unsubscribes after the first
            // one.
            Loaded += (_, _) => Components.Discord.SetStatus_Browsing("Library");
        }

        public bool IsSamePage(object content)
        {
            // True only for this exact instance; any other object, including null, gives false.
            if (content is not LibraryPage page) return false;

            if (page == this)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Supplies three categories built once in the constructor and keeps the user-playlist
        /// category current from MraPlaylistControl events.
        /// </summary>
        public class LibraryPageLoader : LibraryLoaderBase
        {
            List<PlaylistCategory> playlistCategories = new();

            /// <summary>
            /// Lets the add/delete handlers reach the user category after construction; it is
            /// assigned before those handlers are subscribed.
            /// </summary>
            private PlaylistCategory? _userPlaylistsCategory;
            public LibraryPageLoader()
            {
                {
                    // Titles are translated once, when the loader is built, so they keep the
                    // language that was active at that moment.
                    var historyPlaylist = new PlaylistCategory(Translator.String("library.category.mra_playlists"),
                        new List<INewPlaylist>
                        {
                            HistoryPlaylist.Instance,
                           LikedHistoryPlaylist.Instance
                        });

                    var discoveryCategory = new PlaylistCategory(Translator.String("library.category.discovery"), new List<INewPlaylist>
                {
                            new TopTracksPlaylist(),
                            new ELRIBEX.Components.Data.Playlist.New_2026.RecommendationPlaylist(),
                            new ELRIBEX.Components.Data.Playlist.New_2026.VibezPlaylist()
                        });
                    playlistCategories.Add(historyPlaylist);
                    playlistCategories.Add(discoveryCategory);
                    
                    // User playlists will be loaded asynchronously in the background
                    var userPlaylists = new PlaylistCategory(Translator.String("library.category.user_playlists"), new List<INewPlaylist>());
                    userPlaylists.AllowCreate = true;
                    // Cleared only by the dispatched callback below, after the fetch has either
                    // finished or failed.
                    userPlaylists.IsLoading = true;
                    _userPlaylistsCategory = userPlaylists;
                    // The fetch runs off the UI thread. Its results are added through the
                    // application dispatcher because Playlists is bound to the UI. A failed fetch
                    // adds none, but still ends the loading state.
                    _ = System.Threading.Tasks.Task.Run(async () =>
                    {
                        // Starts empty so that a failed fetch still reaches the dispatcher step,
                        // with nothing to add.
                        List<MraPlaylist> loadedPlaylists = [];
                        try
                        {
                            loadedPlaylists = await MraPlaylistControl.Instance.GetPlaylistsAsync();
                        }
                        catch (Exception e)
                        {
                            GarmeTo.Debugg.WriteLine("User playlists failed: " + e.Message);
                        }
                        var mraList = loadedPlaylists;

                        // The loader is not a DispatcherObject, so it reaches the UI thread
                        // through Application.Current.
                        Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                        {
                            foreach (var playlist in mraList)
                            {
                                userPlaylists.Playlists.Add(playlist);
                            }
                            userPlaylists.IsLoading = false;
                        }));
                    });
                    // Added while still empty and loading; its playlists appear after the initial
                    // load has already returned.
                    playlistCategories.Add(userPlaylists);
                }
                // These are static events, so the handlers keep this loader alive while they stay
                // subscribed.
                MraPlaylistControl.OnPlaylistAdded += HandlePlaylistAdded;
                MraPlaylistControl.OnPlaylistDeleted += HandlePlaylistDeleted;
            }

            /// <summary>
            /// Finds the playlist in UserPlaylists on the raising thread, then adds it on the UI
            /// thread. An Id with no match there is ignored.
            /// </summary>
            private void HandlePlaylistAdded(string id)
            {
                var playlist = MraPlaylistControl.Instance.UserPlaylists
                    .FirstOrDefault(p => p.MatchesId(id));

                if (playlist is null) return;

                if (_userPlaylistsCategory is null)
                {
                    return; 
                }

                _ = Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                {
                    // Keeps the same object from being listed twice, for instance when the
                    // background fetch has already added it.
                    if (!_userPlaylistsCategory.Playlists.Contains(playlist))
                    {
                        _userPlaylistsCategory.Playlists.Add(playlist);
                    }
                }));
            }

            /// <summary>
            /// Matching runs on the UI thread against the category's own list. Only MraPlaylist
            /// entries are checked, and only the first match is removed.
            /// </summary>
            private void HandlePlaylistDeleted(string id)
            {
                if (_userPlaylistsCategory is null)
                    return;

                _ = Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                {
                    var toRemove = _userPlaylistsCategory.Playlists
                        .OfType<MraPlaylist>()
                        .FirstOrDefault(p => p.MatchesId(id));

                    if (toRemove is not null)
                    {
                        _userPlaylistsCategory.Playlists.Remove(toRemove);
                    }
                }));
            }

            /// <summary>
            /// Returns the same list on every call, so repeated loads hand out the same category
            /// objects, including the user category that keeps filling in the background.
            /// </summary>
            public override async Task<IEnumerable<PlaylistCategory>> Inner_LoadInitialAsync()
            {
                return playlistCategories;
            }
        }
    }
}
