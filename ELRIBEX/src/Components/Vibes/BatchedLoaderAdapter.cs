/*
 * Pages through the batched loader and turns each loaded context that has music into a VibeM.
 * After every page it yields a marker item with Last set. The skip moves forward by the number of
 * items loaded, and paging stops once a page comes back shorter than Take. The skip is a field, so
 * a later enumeration starts where the previous one stopped.
 */
using System.Collections.Generic;
using System.Linq;
using ELRIBEX.Components.Data.Playlist.New_2026;
using JadShazamAPI.Components.New;

namespace ELRIBEX.Components.Vibes
{
    public class BatchedLoaderAdapter(IBatchedLoader<MusicDataContext> batchedLoader) : VibeEnumerableBase
    {
        private readonly IBatchedLoader<MusicDataContext> _loader = batchedLoader;
        private int _currentSkip = 0;

        protected override async IAsyncEnumerable<VibeM> GetAsyncEnumerator()
        {
            bool hasMore = true;
            while (hasMore)
            {
                var loadedItems = await _loader.GetItems(_currentSkip, Take);
                var contextList = loadedItems?.ToList() ?? [];

                if (contextList.Count > 0)
                {
                    foreach (var context in contextList)
                    {
                        if (context.Music is { } music)
                        {
                            yield return VibeM.Create(music);
                        }
                    }

                    _currentSkip += contextList.Count;
                }

                // A short page ends the loop: with Take 20, a page of 7 items is yielded and then
                // the final marker follows. A null result is treated as an empty page, so it also
                // ends paging.
                if (contextList.Count < Take)
                {
                    hasMore = false;
                }

                yield return new VibeM { Last = true };
            }
        }
    }
}
