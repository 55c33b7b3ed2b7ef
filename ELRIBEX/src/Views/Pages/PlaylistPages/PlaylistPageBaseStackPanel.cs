/*
 * Stack-panel version of the playlist page base, holding elements directly as children of a
 * vertical virtualizing stack panel inside a smooth-scrolling ScrollViewer. Reload streams the
 * subclass's elements into the panel and keeps the create-playlist tile last. Category titles are
 * added without a width binding. UpdateInfos and OnDeletedPlaylist pass their work to the category
 * titles among the children.
 */
using ELRIBEX.Components;
using ELRIBEX.Components.Enums;
using ELRIBEX.Components.Helpers;
using ELRIBEX.Components.Interfaces;
using ELRIBEX.Components.Scripts;
using ELRIBEX.New_2026.MRA_Playlists;
using ELRIBEX.Views.CustomControls;
using ELRIBEX.Views.Windows;
using System.Windows;
using System.Windows.Controls;

namespace ELRIBEX.Views.Pages.PlaylistPages;

public abstract class PlaylistPageBaseStackPanel : LoadablePage
{
    protected readonly VirtualizingStackPanel PlaylistHolder;
    private CreatePlaylist_PItem createPlaylistItem;
    protected bool AddCreatePlaylistButton = true;
    /// <summary>
    /// The constructor sees this initial true value, since subclass constructor bodies assign it
    /// only afterwards.
    /// </summary>
    protected bool EnableLoading = true;

    public PlaylistPageBaseStackPanel()
    {
        // Kept local; after construction the panel is reached only through PlaylistHolder.
        ScrollViewer scrollbar = new ScrollViewer();
        Wpf.Ui.Behaviors.SmoothScrollBehavior.SetIsEnabled(scrollbar, true);
        PlaylistHolder = new()
        {
            Orientation = Orientation.Vertical
        };
        VirtualizingPanel.SetScrollUnit(PlaylistHolder, ScrollUnit.Pixel);
        VirtualizingPanel.SetScrollUnit(scrollbar, ScrollUnit.Pixel);
        scrollbar.Content = PlaylistHolder;
        MainContent.Content = scrollbar;
        if (EnableLoading)
            SetLoadingState(true, false);
    }

    public void RequestReload()
    {
        // Fire-and-forget: the reload continues after this method returns.
        _ = Reload();
    }

    protected async Task Reload()
    {
        if (EnableLoading)
            SetLoadingState(true, true);

        // Old children are removed before the first new element is requested.
        PlaylistHolder.Children.Clear();

        await foreach (var item in GetPlaylistItems())
        {
            PlaylistHolder.Children.Add(item);
            // Called after each element, so the tile is moved to the end each time; an empty
            // result leaves no tile.
            AddCreatePlaylistBuutton();
        }

        if (EnableLoading)
            SetLoadingState(false, true);
    }

    protected abstract IAsyncEnumerable<UIElement> GetPlaylistItems();

    private void AddCreatePlaylistBuutton()
    {
        if (!AddCreatePlaylistButton)
            return;

        // Creates the tile once, then on later calls removes it and adds it again so it stays
        // last.
        if (createPlaylistItem == null)
            createPlaylistItem = new();
        else
            PlaylistHolder.Children.Remove(createPlaylistItem);
        PlaylistHolder.Children.Add(createPlaylistItem);
    }

    internal void UpdateInfos()
    {
        foreach (var child in PlaylistHolder.Children)
        {
            PlaylistItem item = child as PlaylistItem;
            PlaylistCategoryTitle title = child as PlaylistCategoryTitle;

            // Only category titles are asked to refresh; other children are left unchanged.
            title?.UpdateVisualInfo();
        }
    }

    /// <summary>
    /// Each category title is asked to delete the id. The first title that reports a removal ends
    /// the scan.
    /// </summary>
    protected void OnDeletedPlaylist(string id)
    {
        int indexToRemove = -1;
        for (int i = 0; i < PlaylistHolder.Children.Count; i++)
        {
            UIElement child = PlaylistHolder.Children[i];
            PlaylistItem item = child as PlaylistItem;
            if (child is PlaylistCategoryTitle pct)
            {
                if (pct.Delete(id))
                {
                    // Resetting to -1 means the panel itself removes nothing once a title has
                    // handled the deletion.
                    indexToRemove = -1;
                    break;
                }
                continue;
            }
        }
        if (indexToRemove != -1)
            PlaylistHolder.Children.RemoveAt(indexToRemove); 
    }
}
