/*
 * Takes a MusicDataContext and reports whether the music image serves as background.
 */
using ELRIBEX.Components;

namespace ELRIBEX.Views.Pages.New_2026.MusicActionPages
{
    public interface IMusicActionPage
    {
        void SetMusic(MusicDataContext musicDataContext);

        bool UseMusicImageAsBackground();
    }
}
