/*
 * Shows the playlist library in the stack-panel page layout, without the loading overlay or the
 * create-playlist tile. The constructor stores itself as the shared instance, subscribes to the
 * static deletion and share-state events of MraPlaylistControl, and starts a reload. Those events
 * are routed to the base class's removal and refresh methods, and the finalizer unsubscribes both
 * handlers. GetItems walks the panel's children and yields the playlist items it finds, including
 * those inside category titles.
 */
using ELRIBEX.Components;
using ELRIBEX.Components.Helpers;
using ELRIBEX.Components.Interfaces;
using ELRIBEX.New_2026.MRA_Playlists;
using ELRIBEX.Views.CustomControls;
using System.Windows;
using System.Windows.Controls;

namespace ELRIBEX.Views.Pages.PlaylistPages;
internal class LibraryPage : PlaylistPageBaseStackPanel, INavigationAware, IIsSamePage
{
    private static LibraryPage instance;

    public bool IsSamePage(object content)
    {
        return content is LibraryPage;
    }

    public void OnNavigatedFrom()
    {
    }

    /// <summary>
    /// Creates a page on first access; because the constructor also assigns instance, any page
    /// built directly replaces the stored one.
    /// </summary>
    public static LibraryPage Instance => instance ??= new LibraryPage();

    public LibraryPage()
    {
        instance = this;
        EnableLoading = false;
        // The base constructor ran while EnableLoading still held its initial true and switched
        // loading on, so this call switches it back off.
        SetLoadingState(false, true);
        SetEmptyText("", "");
        AddCreatePlaylistButton = false;
        MraPlaylistControl.OnPlaylistDeleted += OnDeletedPlaylist;
        MraPlaylistControl.OnShareStateChanged += OnPlaylistShareStateChanged;
        // Not awaited, so the constructor returns before any items are added.
        _ = Reload();
    }

    ~LibraryPage()
    {
        MraPlaylistControl.OnPlaylistDeleted -= OnDeletedPlaylist;
        MraPlaylistControl.OnShareStateChanged -= OnPlaylistShareStateChanged;
    }

    /// <summary>
    /// The arguments are ignored; any share-state change refreshes every item.
    /// </summary>
    private void OnPlaylistShareStateChanged(string arg1, string arg2, bool arg3)
    {
        UpdateInfos();
    }

    /// <summary>
    /// Yields in panel order, expanding each category title one level into its own items.
    /// </summary>
    private IEnumerable<PlaylistItem> GetItems()
    {
        foreach (object item in PlaylistHolder.Children)
        {
            if (item is PlaylistItem pitem)
                yield return pitem;

            if (item is PlaylistCategoryTitle pct)
            {
                foreach (PlaylistItem subItem in pct.GetItems())
                {
                    yield return subItem;
                }
            }
        }
    }

    protected override async IAsyncEnumerable<UIElement> GetPlaylistItems()
    {
        yield break;
    }

    private async IAsyncEnumerable<UIElement> LoadPlaylists()
    {
        foreach (var item in await MraPlaylistControl.Instance.GetPlaylistsAsync())
        {
            yield return new PlaylistItem();
        }
    }

    public async void OnNavigatedTo()
    {
    }

    private void UpdateAmounts()
    {
    }
}
