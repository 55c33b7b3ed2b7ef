/*
 * Contract for a page listing music, which it exposes asynchronously through AllItems and through
 * GetMusicAtIndex, whose result may be null. Music boxes report back through RemoveMusicBox and
 * RequestDelete, and selection changes are raised as ItemSelectionChanged, typed by the delegate
 * imported statically from CleanSelectionSystem.SelectionService.
 */
using JadShazamAPI.Components.New;
using ELRIBEX.Components;
using ELRIBEX.Components.Data.Playlist.New_2026;
using ELRIBEX.Components.MusicBoxInterface;
using ELRIBEX.Views.Pages.MusicListPage;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using static CleanSelectionSystem.SelectionService;

namespace ELRIBEX.New_2026.PlaylistSystem
{
    public interface IMusicListPage
    {
        Task<IEnumerable<NewMusic>> AllItems { get; }
        IEnumerable<IMusicFilter> Filters { get; }

        bool IsPlaylistable { get; }

        INewPlaylist GetPlaylist();
        int GetMusicCount();

        Task<NewMusic?> GetMusicAtIndex(int navIndex);
        void RemoveMusicBox(INewMusicBox musicBox);
        void RequestDelete(INewMusicBox musicBox);

        public event SelectionChangedEventHandler ItemSelectionChanged;
        bool IsInSelection { get; }

    }
}
