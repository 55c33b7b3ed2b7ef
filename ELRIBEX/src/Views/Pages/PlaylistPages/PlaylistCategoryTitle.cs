/*
 * Category header with its own item list, used to group playlist elements on a page. It stays
 * collapsed until Add puts an element in, and Delete re-evaluates visibility through
 * CheckForVisibility. CheckForVisibility moves itself onto the dispatcher thread when needed. The
 * constructors chain from the icon constructor through the text constructor to the default one.
 * The icon constructor replaces the default mraIcon with a HugeIcons symbol.
 */
using ELRIBEX.Components;
using ELRIBEX.Components.Helpers;
using ELRIBEX.Components.Scripts;
using ELRIBEX.New_2026.MRA_Playlists;
using ELRIBEX.Views.CustomControls;
using ELRIBEX.Views.Pages.PlaylistPages;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using Wpf.Ui.Controls;

namespace ELRIBEX.Views.Pages.PlaylistPages;

/// <summary>
/// Interaction logic for PlaylistCategoryTitle.xaml
/// </summary>
public partial class PlaylistCategoryTitle
{
    /// <summary>
    /// Stays -1 until SetExpanded stores an index.
    /// </summary>
    private int CategoryIndex = -1;

    public PlaylistCategoryTitle()
    {
        InitializeComponent();
        // An empty category takes no space in the page.
        Visibility = Visibility.Collapsed;
        hugeIcon.Visibility = Visibility.Collapsed;
    }

    public PlaylistCategoryTitle(string text) : this()
    {
        SetText(text);
    }

    public PlaylistCategoryTitle(string text, HugeIconsWPF.HugeIconSymbol icon) : this(text)
    {
        mraIcon.Visibility = Visibility.Collapsed;
        hugeIcon.Symbol = icon;
        hugeIcon.Visibility = Visibility.Visible;
    }

    public void SetText(string text)
    {
        categoryTitle.Text = text;
        // The subtitle gets the same text as the title.
        categorySubTitle.Text = text;
    }

    public void Add(UIElement item)
    {
        items.Items.Add(item);
        // Shows the title on the calling thread; unlike CheckForVisibility, Add does not switch to
        // the dispatcher.
        Visibility = Visibility.Visible;
    }

    private void Card_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
    }

    internal void UpdateVisualInfo()
    {
        foreach (object item in items.Items)
        {
            PlaylistItem playlistItem = item as PlaylistItem;
        }
    }

    internal bool Delete(string id)
    {
        // -1 means no match; only another value removes an item, updates visibility and returns
        // true.
        int indexToRemove = -1;
        for (int i = 0; i < items.Items.Count; i++)
        {
            PlaylistItem item = items.Items[i] as PlaylistItem;
        }
        if (indexToRemove != -1)
        {
            items.Items.RemoveAt(indexToRemove);
            CheckForVisibility();
            return true;
        }
        return false;
    }

    void CheckForVisibility()
    {
        // When called off the UI thread, CheckForVisibility calls itself synchronously on the
        // dispatcher and returns, so the item count is read and visibility is set on the UI
        // thread.
        if (!Dispatcher.CheckAccess())
        {
            Dispatcher.Invoke(() =>
            {
                CheckForVisibility();
            });
            return;
        }
        // Removing the last item collapses the title, and any remaining item keeps it visible.
        Visibility = (items.Items.Count > 0).VisibleIfTrue(hiddenValue: Visibility.Collapsed);
    }

    internal void SetExpanded(int index)
    {
        CategoryIndex = index;
    }

    /// <summary>
    /// Entries that are not PlaylistItem are skipped.
    /// </summary>
    internal IEnumerable<PlaylistItem> GetItems()
    {
        foreach (object item in items.Items)
        {
            if (item is PlaylistItem pitem)
                yield return pitem;
        }
    }
}
