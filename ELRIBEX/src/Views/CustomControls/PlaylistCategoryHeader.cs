/*
 * Builds a fixed layout in code, with an icon and a title in a row and an indeterminate bar
 * beneath, and binds it to one PlaylistCategory at a time through SetCategory. The title and icon
 * are copied once, when the category is set. Only the loading bar follows later PropertyChanged
 * notifications, whichever property they name.
 */
using ELRIBEX.Components.Scripts;
using ELRIBEX.New_2026.PlaylistSystem.Loaders;
using HugeIconsWPF;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace ELRIBEX.Views.CustomControls
{
    /// <summary>
    /// The heading of a library category: its icon (when it has one), title and song-list count,
    /// with a loading bar while the category is still being filled.
    /// </summary>
    public class PlaylistCategoryHeader : UserControl
    {
        private readonly HugeIcon icon = new() { FontSize = 20, Margin = new Thickness(0, 0, 8, 0), Visibility = Visibility.Collapsed };
        private readonly TextBlock title = new() { FontSize = 20, FontWeight = FontWeights.SemiBold, VerticalAlignment = VerticalAlignment.Center };
        private readonly ProgressBar loading = new() { IsIndeterminate = true, Height = 3, Visibility = Visibility.Collapsed };
        private PlaylistCategory? category;

        public PlaylistCategoryHeader()
        {
            var row = new StackPanel { Orientation = Orientation.Horizontal };
            row.Children.Add(icon);
            row.Children.Add(title);
            var panel = new StackPanel { Margin = new Thickness(6, 16, 6, 6) };
            panel.Children.Add(row);
            panel.Children.Add(loading);
            Content = panel;
        }

        public void SetCategory(PlaylistCategory newCategory)
        {
            // Unsubscribing the old category first stops a replaced category from driving this
            // header's bar.
            if (category != null) category.PropertyChanged -= OnCategoryChanged;
            category = newCategory;
            // Passing null detaches the old category but leaves the previous title, icon and bar
            // as they were.
            if (category == null) return;
            category.PropertyChanged += OnCategoryChanged;
            title.Text = category.Title;
            // Without an icon the old symbol stays assigned but is collapsed.
            if (category.Icon is { } symbol) icon.Symbol = symbol;
            icon.Visibility = (category.Icon != null).VisibleIfTrue(Visibility.Collapsed);
            UpdateLoading();
        }

        private void OnCategoryChanged(object? sender, PropertyChangedEventArgs e)
        {
            // Notifications may arrive from another thread, and WPF controls may only be touched
            // on their own thread, so the call is queued on the dispatcher and repeated there.
            if (!Dispatcher.CheckAccess()) { Dispatcher.BeginInvoke(() => OnCategoryChanged(sender, e)); return; }
            UpdateLoading();
        }

        /// <summary>
        /// A missing category or a loading flag that is not true both collapse the bar.
        /// </summary>
        private void UpdateLoading() => loading.Visibility = (category?.IsLoading == true).VisibleIfTrue(Visibility.Collapsed);
    }
}
