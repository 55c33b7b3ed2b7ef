using ELRIBEX.Views.CustomControls.Selection;
using JadShazamAPI.Components.New;
using System.Windows.Controls;

namespace ELRIBEX.Views.Pages
{
    public partial class NewMusicDetails
    {
        /// <summary>Opens the playlists menu (tick a playlist to add the song to it, untick to remove it).</summary>
        partial void ShowPlaylistMenu(NewMusic music)
        {
            var menu = new ContextMenu { PlacementTarget = playlistButton };
            menu.Items.Add(new MutliMusicPlaylistContextMenu(new[] { music }));
            menu.IsOpen = true;
        }
    }
}
