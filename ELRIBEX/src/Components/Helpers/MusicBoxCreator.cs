/*
 * Turns NewMusic items into IMusicBox controls, singly or in batches, and also exposes a keyed
 * cache for user controls. Every creation path ends in GetCachedCreate. The batch overloads differ
 * in how results arrive: through an event from a list built on the calling thread, through
 * callbacks after chunks of 10 built on the WPF dispatcher, or as an async stream of chunks of 20
 * built on the dispatcher.
 */
using ELRIBEX.Components.MusicBoxInterface;
using ELRIBEX.Views.CustomControls;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using static ELRIBEX.Components.Helpers.MusicBoxCreator;

namespace ELRIBEX.Components.Helpers
{
    public class MusicBoxCreator
    {
        public class MusicBoxCreatorArgs : EventArgs
        {
            public IEnumerable<IMusicBox> musicBoxes;
        }
        public class MusicBoxCreatedArgs : EventArgs
        {
            public IMusicBox musicBox;

        }

        /// <summary>
        /// Shared by every caller of GetCachedMusicBoxControl and built with a five-minute
        /// TimeSpan.
        /// </summary>
        private static readonly UserControlCache _userControlCache =
            new UserControlCache(TimeSpan.FromMinutes(5));

        /// <summary>
        /// Passes the key and the factory straight to the shared cache's GetOrCreate.
        /// </summary>
        public static T GetCachedMusicBoxControl<T>(
            string key,
            Func<T> createControl)
            where T : UserControl
        {
            return _userControlCache.GetOrCreate(
                key,
                createControl);
        }
        private static Func<IMusicBox> GetFunc(JadShazamAPI.Components.New.NewMusic m, bool allowDelete)
        {
            return () => MusicBoxNew.Create(m, allowDelete, false);
        }

        /// <summary>
        /// Builds a fresh box on each call through MusicBoxNew.Create, passing false as the third
        /// argument; it does not consult _userControlCache.
        /// </summary>
        private static IMusicBox GetCachedCreate(
            JadShazamAPI.Components.New.NewMusic m,
            bool allowDelete)
        {
            return MusicBoxNew.Create(m, allowDelete, false);
        }

        /// <summary>
        /// Runs synchronously, so the returned task is already complete when the caller receives
        /// it.
        /// </summary>
        public static async Task<IMusicBox> CreateAsync(JadShazamAPI.Components.New.NewMusic music, bool allowdelete)
        {
            return GetCachedCreate(music, allowdelete);
        }

        public static async Task<IEnumerable<IMusicBox>> CreateAsync(
    IEnumerable<JadShazamAPI.Components.New.NewMusic> musics,
    bool allowdelete, bool waitForDownload,
    EventHandler<MusicBoxCreatorArgs> OnComplete)
        {
            // An IList input is used as it is and any other sequence is materialized first; null
            // boxes are dropped, and all of this runs on the calling thread.
            var mBoxes = (musics switch
            {
                IList<JadShazamAPI.Components.New.NewMusic> list => list,
                _ => musics.ToList()
            })
            .Select(m => GetCachedCreate(m, allowdelete))
            .Where(x => x != null)
            .ToList();

            if (waitForDownload)
            {
                _ = mBoxes.Any();
            }

            // OnComplete fires with a null sender before the method returns, and it receives the
            // same list instance that is returned.
            OnComplete?.Invoke(null,
                new MusicBoxCreatorArgs
                {
                    musicBoxes = mBoxes
                });

            return mBoxes;
        }
        public static async Task<IEnumerable<IMusicBox>> CreateAsync1(
    IEnumerable<JadShazamAPI.Components.New.NewMusic> musics,
    bool allowdelete,
    Action<IMusicBox[]> OnCreated,
    Action OnFinishedDownload, bool waitForDownload)
        {
            var mBoxes = new List<IMusicBox>();

            // For example, 25 items give chunks of 10, 10 and 5, each created in one dispatcher
            // call on the UI thread, with a Task.Yield between chunks.
            foreach (var chunk in musics.Chunk(10))
            {
                var created = await Application.Current.Dispatcher.InvokeAsync(
                    () => chunk
                        .Select(m => GetCachedCreate(m, allowdelete))
                        .Where(x => x != null)
                        .Select(x => x!)
                        .ToList());

                mBoxes.AddRange(created);

                await Task.Yield();
            }

            // Both callbacks run only after every chunk is done, and OnCreated gets an array copy
            // of the collected boxes.
            OnCreated?.Invoke(mBoxes.ToArray());

            OnFinishedDownload?.Invoke();
            return mBoxes;
        }

        public static async IAsyncEnumerable<IMusicBox> CreateAsync(
    IEnumerable<JadShazamAPI.Components.New.NewMusic> musics,
    bool allowdelete)
        {
            var list = musics.ToList();
            if (list.Count == 0) yield break;

            // For example, 45 items give chunks starting at 0, 20 and 40, holding 20, 20 and 5
            // items.
            for (int i = 0; i < list.Count; i += 20)
            {
                var chunk = list.Skip(i).Take(20).ToList();

                List<IMusicBox>? boxes = [];

                // An InvalidOperationException ends the whole sequence, while any other exception
                // leaves boxes empty, so that chunk yields nothing and the loop moves on.
                try
                {
                    // Background priority lets input and rendering work run ahead of box creation.
                    boxes = await Application.Current.Dispatcher.InvokeAsync(
                        () =>
                        {
                            // Once the app is gone or its dispatcher is shutting down, the chunk
                            // yields nothing instead of creating controls.
                            if (Application.Current == null ||
                                Application.Current.Dispatcher.HasShutdownStarted)
                            {
                                return new List<IMusicBox>();
                            }

                            // Boxes whose CurrentMusic is null are dropped along with null boxes.
                            return chunk
                                .Select(item => GetCachedCreate(item, allowdelete))
                                .Where(mBox =>
                                    mBox != null &&
                                    mBox.CurrentMusic != null)
                                .ToList();
                        },
                        System.Windows.Threading.DispatcherPriority.Background);
                }
                catch (InvalidOperationException)
                {
                    yield break;
                }
                catch
                {
                    // ignored
                }

                foreach (var mBox in boxes)
                {
                    yield return mBox;
                }

                // allow UI thread to breathe
                await Task.Yield();
            }
        }

        public static async Task<IEnumerable<IMusicBox>> CreateAsync(
    IEnumerable<JadShazamAPI.Components.New.NewMusic> musics,
    bool allowdelete, bool waitForDownload)
        {
            // Same as the event overload, with no OnComplete handler.
            return await CreateAsync(musics, allowdelete, waitForDownload, null);
        }
    }

}
