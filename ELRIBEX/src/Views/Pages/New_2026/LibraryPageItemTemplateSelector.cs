/*
 * Picks the XAML template for each bound item. Playlists get PlaylistTemplate, categories get
 * CategoryTemplate, and anything else goes to the base selector.
 */
using System.Windows;
using System.Windows.Controls;
using ELRIBEX.Components.Data.Playlist.New_2026;
using ELRIBEX.New_2026.PlaylistSystem;
using ELRIBEX.New_2026.PlaylistSystem.Loaders;
using ELRIBEX.Views.CustomControls;

namespace ELRIBEX.Views.Pages.New_2026
{
    public class LibraryPageItemTemplateSelector : DataTemplateSelector
    {
        public DataTemplate PlaylistTemplate { get; set; }
        public DataTemplate CategoryTemplate { get; set; }
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // A template property left unset in XAML is returned as null for its item type.
            if (item is INewPlaylist)
            {
                return PlaylistTemplate;
            }
            else if (item is PlaylistCategory)
            {
                return CategoryTemplate;
            }
            return base.SelectTemplate(item, container);
        }
    }
}
