/*
 * Base for playlist pages that hold their elements in a virtualizing items control, placed inside
 * a smooth-scrolling ScrollViewer. Subclasses supply elements through GetPlaylistItems. Reload
 * clears the list and streams those elements in, keeping the shared create-playlist tile at the
 * end. Category titles get their width bound to the list's actual width. Two flags control whether
 * the tile and the loading overlay are used.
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
using System.Windows.Data;

namespace ELRIBEX.Views.Pages.PlaylistPages;

public abstract class PlaylistPageBase : LoadablePage
{
    protected readonly Wpf.Ui.Controls.VirtualizingItemsControl PlaylistHolder;
    protected readonly ScrollViewer scrollbar;
    /// <summary>
    /// Created on the first add and reused on later reloads.
    /// </summary>
    private CreatePlaylist_PItem createPlaylistItem;
    protected bool AddCreatePlaylistButton = true;
    /// <summary>
    /// The constructor reads the initial value, because a subclass constructor body runs after this
    /// constructor; a subclass change affects only Reload.
    /// </summary>
    protected bool EnableLoading = true;

    public PlaylistPageBase()
    {
        scrollbar = new ScrollViewer();
        Wpf.Ui.Behaviors.SmoothScrollBehavior.SetIsEnabled(scrollbar, true);
        // The cache length is counted in whole items rather than pixels.
        PlaylistHolder = new()
        {
            CacheLengthUnit = VirtualizationCacheLengthUnit.Item
        };
        // Pixel scroll units on both elements give smooth scrolling instead of jumping item by
        // item.
        VirtualizingPanel.SetScrollUnit(PlaylistHolder, ScrollUnit.Pixel);
        VirtualizingPanel.SetScrollUnit(scrollbar, ScrollUnit.Pixel);
        scrollbar.Content = PlaylistHolder;
        MainContent.Content = scrollbar;
        if (EnableLoading)
            SetLoadingState(true, false);
    }

    public void RequestReload()
    {
        // Not awaited, so callers return while items are still streaming in.
        _ = Reload();
    }

    protected async Task Reload()
    {
        if (EnableLoading)
            SetLoadingState(true, true);

        // The list empties at once, before the first element arrives.
        PlaylistHolder.Items.Clear();

        await foreach (var item in GetPlaylistItems())
        {
            if (item is PlaylistCategoryTitle pct)
            {
                // Binding to the holder's ActualWidth makes a category title follow the list's
                // width as it resizes.
                Binding binding = new Binding
                {
                    Source = PlaylistHolder,
                    Path = new PropertyPath(nameof(ActualWidth))
                };
                BindingOperations.SetBinding(pct, WidthProperty, binding);
                pct.InvalidateVisualRecursively();
            }
            PlaylistHolder.Items.Add(item);
            // Runs after every element, so the tile stays last while items stream in: A gives [A,
            // tile], then B gives [A, B, tile]. With no elements, no tile is added.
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

        // The first call creates the tile. Later calls take it out and add it again, which moves
        // it to the end.
        if (createPlaylistItem == null)
            createPlaylistItem = new();
        else
            PlaylistHolder.Items.Remove(createPlaylistItem);
        PlaylistHolder.Items.Add(createPlaylistItem);
    }

    internal void UpdateInfos()
    {
        foreach (object obj in PlaylistHolder.Items)
        {
            PlaylistItem pItem = obj as PlaylistItem;
        }
    }

    protected void OnDeletedPlaylist(string id)
    {
        int indexToRemove = -1;
        for (int i = 0; i < PlaylistHolder.Items.Count; i++)
        {
            PlaylistItem item = PlaylistHolder.Items[i] as PlaylistItem;
        }
        if (indexToRemove != -1)
            PlaylistHolder.Items.RemoveAt(indexToRemove);
    }
}
