using GarmeTo;
using JadShazamAPI.Components.New;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ELRIBEX.Components.Vibes
{
    /// <summary>
    /// Turns a source's stream of songs (batches closed by a VibeM marked Last) into the
    /// IVibeEnumerable events. One request reads up to the next marker: NewBatchLoadStart, then
    /// OnGotNewItems with the batch (markers left out), or OnLoadLastVibe once the stream has
    /// ended. A request while one runs is ignored.
    /// </summary>
    public abstract class VibeEnumerableBase : IVibeEnumerable
    {
        private IAsyncEnumerator<VibeM> _enumerator;
        private bool _loading;
        private bool _ended;

        /// <summary>Songs per batch the source aims at; the last request's amount.</summary>
        public int Take { get; protected set; } = 5;

        public event Action NewBatchLoadStart;
        public event Action OnLoadLastVibe;
        public event Action<List<NewMusic>> OnGotNewItems;

        protected abstract IAsyncEnumerable<VibeM> GetAsyncEnumerator();

        public void RequestMoreVibes(int amount = 5)
        {
            _ = RequestMoreVibesAsync(amount);
        }

        /// <summary>The request as a task: done when its batch (or the end) has been announced.</summary>
        public async Task RequestMoreVibesAsync(int amount = 5)
        {
            lock (this)
            {
                if (_loading || _ended) return;
                _loading = true;
            }
            if (amount > 0) Take = amount;

            var batch = new List<NewMusic>();
            bool ended = false;
            try
            {
                NewBatchLoadStart?.Invoke();
                _enumerator ??= GetAsyncEnumerator().GetAsyncEnumerator();
                while (true)
                {
                    if (!await _enumerator.MoveNextAsync())
                    {
                        ended = true;
                        break;
                    }
                    var item = _enumerator.Current;
                    if (item == null) continue;
                    if (item.Last) break;
                    batch.Add(item);
                }
            }
            catch (Exception e)
            {
                // a failing source (e.g. offline) ends the feed rather than leaving it loading
                Debugg.WriteLine("Vibes source failed: " + e.Message);
                ended = true;
            }
            finally
            {
                lock (this)
                {
                    _loading = false;
                    _ended = ended;
                }
            }

            if (batch.Count > 0)
                OnGotNewItems?.Invoke(batch);
            if (ended)
                OnLoadLastVibe?.Invoke();
        }
    }
}
