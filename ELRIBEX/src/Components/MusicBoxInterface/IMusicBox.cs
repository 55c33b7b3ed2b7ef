using JadShazamAPI.Components.New;
using ELRIBEX.New_2026.PlaylistSystem;
using ELRIBEX.Views.Pages.MusicListPage;
using System;

namespace ELRIBEX.Components.MusicBoxInterface
{
    /// <summary>
    /// A music box that can be selected, reloads its image when the page asks, and recolours itself
    /// through UpdateColors.
    /// </summary>
    public interface IMusicBox : ISelectableControl, INewMusicBox
    {
        /// <summary>
        /// Diese Methode soll das ImageControl auf null setzen und ein Reload Triggern.
        /// Ist dafür da, Im Playlist-Mode wo alle Playlists für alle Vibes verwendet werden, das Kontrollen bzw. Trigger der Seiten zuständig sind
        /// und nicht die MusicBoxen.
        /// </summary>
        void RefreshImage();
        void SetInfo(MusicListPageParent parent, int index);

        void UpdateColors();
    }

    /// <summary>
    /// A box showing one NewMusic. MatchesId finds the box for a track either by object or by id.
    /// OnDeleteButtonClick is raised when the delete button is used, which AllowDeleteButton
    /// permits.
    /// </summary>
    public interface INewMusicBox
    {
        NewMusic CurrentMusic { get; }
        public bool AllowDeleteButton { get; set; }

        bool MatchesId(NewMusic music);
        bool MatchesId(string musicId);

        void SetMusic(string id);
        void SetInfo(IMusicListPage parent, int index);

        public event EventHandler OnDeleteButtonClick;
    }
}
