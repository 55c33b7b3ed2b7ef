using ELRIBEX.Views.Windows.New;
using ELRIBEX.Views.Windows.New.Page;
using JadShazamAPI.Components.New;

namespace ELRIBEX.Views.Pages
{
    public partial class NewMusicDetails
    {
        /// <summary>Opens the song's plain lyrics in their own window.</summary>
        partial void OpenLyrics(NewMusic music) => BaseWindow.Open(music.FullName, window => new LyricPage(window, music));
    }
}
