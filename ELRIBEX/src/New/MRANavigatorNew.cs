/*
 * Shows pages in the main window's frame. Every request ends in Page, which runs on the UI thread.
 * It does nothing when the shown page reports it is the same page or refuses to be left, and
 * otherwise asks the frame to navigate. The frame's Navigated event, subscribed once in the
 * constructor, then does the bookkeeping: it notifies the left page and the new page, clears a
 * replaced loading page, sets or clears the window background and swaps the drag-and-drop
 * override. The field previous carries the shown content from one Navigated call to the next.
 */
using ELRIBEX.Components;
using ELRIBEX.Components.Data.Playlist.New_2026;
using ELRIBEX.Components.Interfaces;
using ELRIBEX.Components.Scripts;
using ELRIBEX.New_2026.PlaylistSystem;
using ELRIBEX.Views.Pages;
using ELRIBEX.Views.Pages.MusicListPage;
using ELRIBEX.Views.Pages.New_2026;
using ELRIBEX.Views.Pages.PlaylistPages;
using JadShazamAPI.Components.New;
using System.Windows.Controls;
using System.Windows.Navigation;
using LibraryPage = ELRIBEX.Views.Pages.New_2026.LibraryPage;
using SettingsPageNew = ELRIBEX.Views.Pages.New_2026.Settings.SettingsPageNew;

namespace ELRIBEX.New
{
    /// <summary>
    /// The navigator of the main window: shows pages in its frame and honours the page contracts
    /// (may the current page be left, is it the same page, navigation and background callbacks).
    /// </summary>
    public class MRANavigatorNew : IMRANavigator
    {
        public static IMusicListPage HistoryPage => HistoryPlaylist.PageInstance;

        private readonly Frame frame;
        /// <summary>
        /// Created on the first Loading call and reused afterwards.
        /// </summary>
        private LoadingNew? loadingPage;

        public MRANavigatorNew(Frame frame)
        {
            this.frame = frame;
            frame.Navigated += OnNavigated;
        }

        public void Loading(string loadingText = "", bool enableProgressBar = true, Task<bool> listenStarted = null)
        {
            App.RunOnUIAction(() =>
            {
                // One loading page for the whole run: it keeps its listener handlers for its lifetime.
                loadingPage ??= new LoadingNew();
                // Reset on every show, so the text and progress bar of an earlier call do not
                // carry over.
                loadingPage.Initilize(loadingText, enableProgressBar);
                Page(loadingPage);
            });
        }

        /// <summary>
        /// The page is built inside the UI action because WPF pages belong to the thread that
        /// creates them.
        /// </summary>
        public void MusicDetails(string musicId, MusicListPageParent? parentPage = null, int index = -1)
            => App.RunOnUIAction(() => Page(new NewMusicDetails(musicId, parentPage, index)));

        public void MusicDetails(NewMusic music, MusicListPageParent? parentPage = null, int index = -1)
            => App.RunOnUIAction(() => Page(new NewMusicDetails(music, parentPage, index)));

        public void History() => Page(HistoryPlaylist.PageInstance);

        public void LikedHistory() => Page(LikedHistoryPlaylist.PageInstance);

        public void Playlist(PlaylistPageBase? playlist = null) => Page(playlist ?? (Page)LibraryPage.Instance);

        public void Settings() => Page(SettingsPageNew.Instance);

        public void SearchPanel(string searchTerm) => App.RunOnUIAction(() => Page(new SearchPage(searchTerm)));

        public void MainMenu() => Page(Views.Pages.MainMenu.Instance);

        public void Page(Page page)
        {
            App.RunOnUIAction(() =>
            {
                object current = frame.Content;
                // Checked before the guard, so reopening the shown page never asks that page
                // whether it may be left.
                if (current is IIsSamePage same && same.IsSamePage(page))
                    return;
                if (current is INavigationPage guarded && !guarded.CanNavigateAway())
                    return;
                frame.Navigate(page);
            });
        }

        /// <summary>
        /// Content shown before the current navigation, kept so that the next Navigated call can
        /// notify it.
        /// </summary>
        private object? previous;

        private void OnNavigated(object sender, NavigationEventArgs e)
        {
            if (previous is INavigationAware left)
                left.OnNavigatedFrom();
            // A loading page is cleared only when other content replaced it; a navigation that
            // lands on the same instance leaves it intact.
            if (previous is ILoadingPage loading && previous != e.Content)
                loading.Clear();
            previous = e.Content;

            if (e.Content is IBackground background)
                background.OnBackgroundImageLoaded(image => MainWindow.Instance.SetBGImage(image));
            else
                MainWindow.Instance.SetBGImage(null);

            // A page with its own drop rules (the batch page) takes the drops while it is shown.
            DragManager.SetOverrideConfig((e.Content as IDragDropConfigPage)?.GetDragManagerConfig());

            if (e.Content is INavigationAware entered)
                entered.OnNavigatedTo();
        }
    }
}
