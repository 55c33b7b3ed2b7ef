/*
 * Builds a shuffled crawl outward from seed music. A random seed that has a related link adds its
 * related songs to a shared pool. Items are then drawn from the pool at random. Those with missing
 * values that pass the filter are fetched concurrently, and each fetched item can add its own
 * related songs to the pool. Results come out in groups of Take, each group followed by a Last
 * marker.
 */
using JadShazamAPI;
using JadShazamAPI.Components.Classes;
using JadShazamAPI.Components.New;
using GarmeTo;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ELRIBEX.Components.Vibes
{
    public class VibeEnumerable : VibeEnumerableBase
    {
        private NewMusic[] StartArray;
        /// <summary>
        /// Pool of candidates to draw from. It is locked on every change because AddRelateds can
        /// run on other threads through Task.Run and inside the fill tasks.
        /// </summary>
        private List<VibeM> BaseList = [];


        public VibeEnumerable(IEnumerable<NewMusic> musics)
        {
            StartArray = musics.ToArray();
            foreach (var item in StartArray)
            {
                BaseList.Add(VibeM.Create(item));
            }
        }

        protected override async IAsyncEnumerable<VibeM> GetAsyncEnumerator()
        {
            var items = BaseList.Where(x => !string.IsNullOrEmpty(x.RelatedSongLink)).ToArray();
            Random rnd = new();

            List<Task<VibeM>> refill = [];

            // If no item has a related link, null is passed and AddRelateds adds nothing.
            var rndStart = items.Length > 0 ? items[rnd.Next(items.Length)] : null;
            await AddRelateds(rndStart);

            while (BaseList.Count > 0)
            {
                VibeM item;
                lock (BaseList)
                {
                    var rndNum = rnd.Next(BaseList.Count);

                    item = BaseList[rndNum];
                    BaseList.RemoveAt(rndNum);
                }

                if (item == null) continue;

                // Items that have no missing values are removed from the pool without being
                // yielded.
                if (item.HasMissingValues())
                {
                    if (Filter(item))
                    {
                        refill.Add(FillVibeInfo(item));
                    }
                    else
                    {
                        // Seeds and items already in the saveable part of History are not
                        // returned, but their related songs still feed the pool before the next
                        // draw.
                        await Task.Run(() => AddRelateds(item));
                    }
                }

                // With Take 10, queuing the tenth task awaits all ten fetches, yields them, then
                // yields the marker.
                if (refill.Count >= Take)
                {
                    var result = await Task.WhenAll(refill);
                    foreach (var vibeM in result)
                    {
                        yield return vibeM;
                    }

                    refill.Clear();
                    yield return new() { Last = true };
                }
            }

            // Leftover fetches are filtered again after merging and are not followed by a Last
            // marker.
            if (refill.Count > 0)
            {
                var items2 = await Task.WhenAll(refill);
                foreach (var vibeM in items2)
                {
                    if (!Filter(vibeM)) continue;

                    yield return vibeM;
                }
            }

            Debugg.WriteLine("GetAll Music Crawl end");
        }

        private bool Filter(VibeM y) => StartArray.FirstOrDefault(x => x.MatchesId(y)) is null
            && !History.Instance.IsInSaveablePart(y);

        private async Task<VibeM> FillVibeInfo(VibeM item)
        {
            var gotItem = await MusicGetter.GetMusicAsync(item.ToMusicGetterItem());
            // The fetched data is merged into the same instance, so the task returns the item that
            // was queued.
            item.MergeToThis(gotItem);

            await AddRelateds(item);

            return item;
        }

        private async Task AddRelateds(VibeM item)
        {
            if (!string.IsNullOrEmpty(item?.RelatedSongLink))
            {
                var relateds = await RelatedMusicGetter.GetMusics1(item.RelatedSongLink);
                var musics = relateds.Musics ?? [];

                foreach (var musicItem in musics)
                {
                    if (string.IsNullOrEmpty(musicItem?.PreviewAudio)) continue;

                    // Seeds are never re-added, and each added item is one level deeper than its
                    // source.
                    if (StartArray.FirstOrDefault(x => x.MatchesId(musicItem)) is not null) continue;
                    lock (BaseList)
                    {
                        BaseList.Add(VibeM.Create(musicItem, item.Depth + 1));
                    }
                }
            }
        }
    }
}
