using ELRIBEX.Components.Interfaces;
using ELRIBEX.Views.Windows.New.Page;
using JadShazamAPI.Components.New;

namespace ELRIBEX.Views.Windows.New
{
    /// <summary>Openers of the pages that need the window's closing hooks.</summary>
    public partial class BaseWindow
    {
        /// <summary>Opens the preview player window; closing it saves the volume and stops playback.</summary>
        public static BaseWindow OpenPreview(NewMusic music)
        {
            PreviewPage? page = null;
            var window = Open(music.FullName, w => page = new PreviewPage(w, music));
            window.Closed += (_, _) =>
            {
                page?.SaveVolume();
                page?.StopAndClear();
            };
            return window;
        }

        /// <summary>Opens the playlist download window; closing it asks first while downloads run.</summary>
        public static BaseWindow OpenPlaylistDownloader(string title, IPlaylistable playlist)
        {
            PlaylistDownloaderPage? page = null;
            var window = Open(title, w => page = new PlaylistDownloaderPage(w, playlist));
            window.Closing += (_, e) => page?.OnClosing(e);
            return window;
        }
    }
}
