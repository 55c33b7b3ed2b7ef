/*
 * Navigation contract with one method per destination. MusicDetails is overloaded to take either
 * an id or a NewMusic, with the optional parent page and index defaulting to null and -1; Loading
 * takes optional text, a progress-bar flag that defaults to true, and an optional Task<bool>.
 */
using JadShazamAPI.Components.New;
using ELRIBEX.Views.Pages.MusicListPage;
using ELRIBEX.Views.Pages.PlaylistPages;
using System.Threading.Tasks;
using System.Windows.Controls;

namespace ELRIBEX.New
{
    public interface IMRANavigator
    {
        void Loading(string loadingText = "", bool enableProgressBar = true, Task<bool> listenStarted = null);
        void MusicDetails(string musicId, MusicListPageParent? parentPage = null, int index = -1);
        void MusicDetails(NewMusic music, MusicListPageParent? parentPage = null, int index = -1);
        void History();
        void LikedHistory();
        void Playlist(PlaylistPageBase? playlist = null);
        void Page(Page page);
        void Settings();
        void SearchPanel(string searchTerm);
        void MainMenu();
    }
}
