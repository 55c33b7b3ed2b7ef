using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Media;
using HugeIconsWPF;
using JadShazamAPI;
using JadShazamAPI.Components.New;
using Lepo.i18n;
using ELRIBEX.Components.Vibes;

namespace ELRIBEX.Components.Data.Playlist.New_2026
{
    /// <summary>
    /// The library's way into the Vibez feed: picks seed songs from the liked songs and the
    /// history and opens the preview feed over a VibezLoader grown from them. The feed is endless,
    /// so it has no song count and nothing to delete.
    /// </summary>
    public class VibezPlaylist : INewPlaylist
    {
        public string Id => "mra_vibez";
        public string Title => Translator.String("vibez.title");
        public string Description => Translator.String("vibez.description");
        public int MusicAmount => -1;

        public string GetEmptyText() => Translator.String("vibez.empty");

        public Task<ImageSource?> LoadImageAsync() => Task.FromResult<ImageSource?>(null);

        /// <summary>Liked songs first, then the history, newest first.</summary>
        public static IEnumerable<NewMusic> SeedCandidates()
        {
            var history = History.Instance;
            if (history == null) return [];
            return history.LikedHistory.GetMusicList().Concat(history.MusicHistory.GetMusicList());
        }

        /// <summary>A new crawler from the picked seeds, or null when the history has no playable song.</summary>
        public static VibezAlgorithm.VibezLoader? CreateLoader()
        {
            return VibezAlgorithm.Matches(SeedCandidates(), out var seeds) ? new VibezAlgorithm.VibezLoader(seeds) : null;
        }

        /// <summary>The first page of a fresh feed.</summary>
        public async Task<IEnumerable<NewMusic>> GetAllMusicListAsync()
        {
            var loader = CreateLoader();
            if (loader == null) return [];
            return (await loader.GetItems(0, 20)).Select(c => c.Music).Where(m => m != null).ToList();
        }

        public void OnClick()
        {
            var loader = CreateLoader();
            if (loader == null)
            {
                MainWindow.Instance?.ShowSnackBar(GetEmptyText(), Title, HugeIconSymbol.MusicNote01Icon);
                return;
            }
            App.Navigate.Page(new VibezScrollerNew(loader));
        }
    }
}
