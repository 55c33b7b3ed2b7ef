/*
 * Supplies a NewMusic plus two brushes for a title bar's text and background.
 */
using JadShazamAPI.Components.New;
using System.Windows.Media;

namespace ELRIBEX.Components.Helpers
{
    public interface IMusicDetails
    {
        NewMusic GetMusic();

        Brush GetTitlebarTextColorBrush();
        Brush GetTitlebarBackgroundColorBrush();
    }
}
