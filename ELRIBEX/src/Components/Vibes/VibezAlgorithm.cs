/*
 * Picks a small, artist-diverse set of seed songs and drives a personalized song feed. The loader
 * builds genre and artist preference sets from its seed songs and marks their ids as seen. It then
 * fetches their related songs in the background into a weighted candidate pool. GetItems waits for
 * that first fetch, then grows a history by weighted random draws from the pool, each draw also
 * fetching that song's related songs, until the requested page exists. RequestMoreVibes serves
 * pages of that history through events, one request at a time.
 */
using JadShazamAPI.Components.New;
using ELRIBEX.Components.Data.Playlist.New_2026;
using GarmeTo;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace ELRIBEX.Components.Vibes
{
    public class VibezAlgorithm
    {
        /// <summary>
        /// Keeps only non-null songs with both an id and a preview, keeps the first song for each
        /// id, and ranks them by a richness score. For example, 2 genres, 1 artist and a related
        /// link give 2*1.2 + 1 + 1.5 = 4.9. It then walks the ranking and takes songs with a new
        /// first artist, stopping at 5. Returns false only when nothing is usable.
        /// </summary>
        internal static bool Matches(IEnumerable<NewMusic> candidateBaseMusics, out List<NewMusic> filtered)
        {
            filtered = new List<NewMusic>();
            if (candidateBaseMusics == null)
            {
                return false;
            }
            var validMusics = candidateBaseMusics.Where(m => m != null && !string.IsNullOrEmpty(m.Id) && !string.IsNullOrEmpty(m.PreviewAudio)).ToList();

            if (validMusics.Count == 0)
            {
                return false;
            }

            var scored = validMusics
                .GroupBy(m => m.Id)
                .Select(g => g.First())
                .Select(m => new
                {
                    Music = m,
                    Score = (m.Genres?.Length ?? 0) * 1.2 +
                            (m.Artists?.Count ?? 0) * 1.0 +
                            (!string.IsNullOrEmpty(m.RelatedSongLink) ? 1.5 : 0)
                })
                .OrderByDescending(x => x.Score)
                .ToList();

            var seenArtists = new HashSet<string>();

            foreach (var item in scored)
            {
                // Get first artist name
                var firstArtist = item.Music.Artists?.FirstOrDefault()?.Name;
                // A repeated first artist is accepted only while fewer than 2 songs are chosen,
                // and it is not recorded again. Songs with no first artist are never treated as
                // repeats.
                if (firstArtist != null && seenArtists.Contains(firstArtist))
                {
                    // artist already taken -> only allow LOW priority duplicates as fallback if we have too few results
                    if (filtered.Count < 2)
                    {
                        filtered.Add(item.Music);
                    }

                    continue;
                }

                if (firstArtist != null)
                {
                    seenArtists.Add(firstArtist);
                }

                filtered.Add(item.Music);

                if (filtered.Count >= 5)
                {
                    break; // target count
                }
            }

            if (filtered.Count == 0)
            {
                return false;
            }

            // If still low, use the top scored instead
            if (filtered.Count < 3)
            {
                // Fewer than 3 picks replaces the diverse selection with the 3 best-scored songs,
                // which may share an artist. It yields fewer than 3 when there are fewer distinct
                // ids.
                filtered = scored.Take(3).Select(x => x.Music).ToList();
            }

            return true;
        }

        /// <summary>
        /// A copied song tagged with how many related-song hops away from the seeds it was found.
        /// </summary>
        private class VibeM : NewMusic
        {
            public int Depth;

            public static VibeM Create(NewMusic m, int depth)
            {
                var vibeM = new VibeM();
                vibeM.CopyFrom(m, false);
                vibeM.Depth = depth;
                return vibeM;
            }
        }

        /// <summary>
        /// Weight is what PickWeighted draws by and what TrimPool ranks by. Depth is passed on so a
        /// candidate's related songs get Depth + 1.
        /// </summary>
        private record VibeCandidate(VibeM Data, int Depth, double Weight);

        public class VibezLoader : IBatchedLoader<MusicDataContext>, IVibeEnumerable
        {
            /// <summary>
            /// Ids already placed in history or given as seeds. Candidates with these ids are
            /// skipped when fetched and again when drawn.
            /// </summary>
            private readonly ConcurrentDictionary<string, byte> _seenIds = new();           // thread-safe
            private readonly ConcurrentDictionary<string, byte> _preferredGenres = new();   // thread-safe
            private readonly ConcurrentDictionary<string, byte> _preferredArtists = new();  // thread-safe
            private readonly List<MusicDataContext> _history = new();          // protected by _stateLock
            private readonly List<VibeCandidate> _pool = new();                // protected by _stateLock

            // Fine-grained lock only for history and pool (hot path)
            private readonly object _stateLock = new();

            // Shared: weights are computed in concurrent related-song callbacks.
            private readonly Random _rng = Random.Shared;

            // Signals when the initial app-loading batch is complete so GetItems
            // doesn't return empty results while it's still being fetched.
            private readonly TaskCompletionSource _initialLoadTcs = new(TaskCreationOptions.RunContinuationsAsynchronously);

            // ==================== INIT ====================
            public VibezLoader(IEnumerable<NewMusic> baseMusics)
            {
                // Build preference profile
                foreach (var m in baseMusics)
                {
                    // The literal "Music" label is never stored as a preference, so it earns no
                    // genre bonus in CalculatePersonalizedWeight.
                    if (m.Genres != null)
                    {
                        foreach (var g in m.Genres)
                        {
                            if (g != "Music")
                            {
                                _preferredGenres.TryAdd(g, 1);
                            }
                        }
                    }

                    if (m.Artists != null)
                    {
                        foreach (var a in m.Artists)
                        {
                            _preferredArtists.TryAdd(a.Name, 1);
                        }
                    }

                    // pre-seed so we never show the app-loading items again
                    if (!string.IsNullOrEmpty(m.Id))
                    {
                        _seenIds.TryAdd(m.Id, 1);
                    }
                }

                // kick off initial expansion in background (exactly once)
                // but signal the initial batch loaded as soon as those are prepared
                _ = Task.Run(() => InitialLoadAsync(baseMusics));
            }

            /// <summary>
            /// Fetches the related songs of every seed that has a link, all at depth 1 with parent
            /// weight 1.0, and runs the fetches concurrently.
            /// </summary>
            private async Task InitialLoadAsync(IEnumerable<NewMusic> baseMusics)
            {
                try
                {
                    await Task.WhenAll(
                        baseMusics
                            .Where(m => !string.IsNullOrEmpty(m.RelatedSongLink))
                            .Select(m => LoadRelatedMusicAsync(m.RelatedSongLink!, 1, 1.0)));
                }
                catch (Exception)
                {
                    /* isolated failures don't kill everything */
                }
                finally
                {
                    // Always signal — whether success, failure, or cancellation,
                    // GetItems must stop waiting and serve whatever is in History.
                    _initialLoadTcs.TrySetResult();
                }
            }

            // ==================== CORE PAGINATION ====================
            public async Task<IEnumerable<MusicDataContext>> GetItems(int skip, int take, CancellationToken token = default)
            {
                // The history must hold at least skip + take entries. For example, skip 5 and take
                // 5 need 10 entries.
                int target = skip + take;

                // Cancelling the token while the first fetch runs ends this wait with an
                // exception.
                await _initialLoadTcs.Task.WaitAsync(token);

                bool needsMore;
                lock (_stateLock)
                {
                    // Expansion stops once the page is covered or the pool runs dry. An empty pool
                    // gives a short or empty page.
                    needsMore = _history.Count < target && _pool.Count > 0;
                }

                // Each pass adds at most one history entry, because a drawn song whose id was
                // already seen adds nothing. The loop can therefore run more passes than there are
                // missing entries.
                while (needsMore)
                {
                    token.ThrowIfCancellationRequested();
                    await ExpandOnceAsync(token);

                    lock (_stateLock)
                    {
                        needsMore = _history.Count < target && _pool.Count > 0;
                    }
                }

                lock (_stateLock)
                {
                    // The page is copied into a new list under the lock, so later appends to
                    // history don't affect what the caller holds.
                    return _history.Skip(skip).Take(take).ToList();
                }
            }

            private async Task ExpandOnceAsync(CancellationToken ct)
            {
                VibeCandidate next;
                lock (_stateLock)
                {
                    if (_pool.Count == 0)
                    {
                        return;
                    }

                    // The drawn candidate is removed from the pool, so it is never drawn twice.
                    next = PickWeighted(_pool);
                }

                // Add to history only once
                if (!string.IsNullOrEmpty(next.Data.Id) && _seenIds.TryAdd(next.Data.Id, 1))
                {
                    // TryAdd checks and marks the id in one step. The same song reached through
                    // two related lists, or by concurrent callers, enters history only once. Its
                    // related songs are still fetched below.
                    var context = MusicDataContext.FromMusic(next.Data);
                    lock (_stateLock)
                    {
                        _history.Add(context);
                    }

                    // Warm metadata in background (non-blocking)
                    if (context.Music != null)
                    {
                        // The metadata fill runs without being awaited and swallows its errors.
                        // The token only stops the task from starting.
                        _ = Task.Run(async () =>
                        {
                            try
                            {
                                if (context.Music?.HasMissingValues() == true)
                                {
                                    await context?.Music?.FillInformationAsync(true);
                                }
                            }
                            catch
                            {
                            }
                        }, ct);
                    }
                }

                // Expand related songs
                if (!string.IsNullOrEmpty(next.Data.RelatedSongLink))
                {
                    // Children are one hop deeper and inherit this candidate's weight, so weights
                    // decay along a chain.
                    await LoadRelatedMusicAsync(next.Data.RelatedSongLink, next.Depth + 1, next.Weight);
                }

                // Keep the pool bounded
                lock (_stateLock)
                {
                    // Called under _stateLock because TrimPool mutates the pool without locking.
                    TrimPool();
                }
            }

            // ==================== RELATED MUSIC (personalized) ====================
            private async Task LoadRelatedMusicAsync(string relatedLink, int newDepth, double parentWeight)
            {
                try
                {
                    // The callback may run concurrently with draws. Candidates are built outside
                    // the lock and added in one locked AddRange. The seen check here reflects only
                    // the moment of arrival, which is why ExpandOnceAsync checks again.
                    await JadShazamAPI.Components.Classes.RelatedMusicGetter.GetMusics1(relatedLink, false, delegate (object? s, JadShazamAPI.Components.Classes.RelatedMusicGetter.MusicListEventArgs e)
                    {
                        var candidates = new List<VibeCandidate>();

                        foreach (var m in e.Musics ?? Enumerable.Empty<NewMusic>())
                        {
                            if (m == null || string.IsNullOrEmpty(m.Id) || _seenIds.ContainsKey(m.Id) || string.IsNullOrEmpty(m.PreviewAudio))
                            {
                                continue;
                            }

                            double personalizedWeight = CalculatePersonalizedWeight(parentWeight, newDepth, m);
                            candidates.Add(new VibeCandidate(VibeM.Create(m, newDepth), newDepth, personalizedWeight));
                        }

                        lock (_stateLock)
                        {
                            _pool.AddRange(candidates);
                        }

                        return;
                    });
                }
                catch
                {
                }
            }

            /// <summary>
            /// Above 400 entries, sorts by weight descending, keeps the heaviest entry per id and
            /// retains the best 200.
            /// </summary>
            private void TrimPool()
            {
                if (_pool.Count <= 400)
                {
                    return;
                }

                _pool.Sort((a, b) => b.Weight.CompareTo(a.Weight));
                var best = _pool.DistinctBy(x => x.Data.Id).Take(200).ToList();
                _pool.Clear();
                _pool.AddRange(best);
            }

            // ==================== PERSONALIZED WEIGHT ====================
            private double CalculatePersonalizedWeight(double parentWeight, int depth, NewMusic candidate)
            {
                // Base depth decay
                double baseWeight = Math.Pow(0.95, depth);

                // Parent influence (core "related to X" idea)
                double weight = parentWeight * 0.8 * baseWeight;

                // Preference bonuses
                int genreMatches = candidate.Genres?.Count(g => _preferredGenres.ContainsKey(g)) ?? 0;
                // Worked example with parent weight 1.0 at depth 1 and one genre match: 0.95 * 0.8
                // = 0.76, then times (1 + ln 2) ≈ 1.287, then times noise in [0.9, 1.1). The same
                // song's child at depth 2 starts from 1.287 * 0.8 * 0.9025 ≈ 0.929.
                int artistMatches = candidate.Artists?.Count(a => _preferredArtists.ContainsKey(a.Name)) ?? 0;

                if (genreMatches > 0)
                {
                    // The logarithm makes extra matches add less and less: 1 match gives ×1.69, 3
                    // matches ×2.39.
                    weight *= (1.0 + Math.Log(genreMatches + 1));
                }

                if (artistMatches > 0)
                {
                    weight *= (1.0 + Math.Log(artistMatches + 1));
                }

                if (genreMatches == 0 && artistMatches == 0)
                {
                    weight *= 0.8; // slight penalty only, never eliminate
                }

                // Small exploration noise (prevents over-personalization)
                double noise = 0.9 + (_rng.NextDouble() * 0.2);
                // Noise scales the weight by 0.9 up to just under 1.1.
                weight *= noise;

                // The 0.1 floor keeps every candidate drawable and keeps the draw total positive.
                return Math.Max(weight, 0.1);
            }

            // ==================== WEIGHTED RANDOM PICK ====================
            private VibeCandidate PickWeighted(List<VibeCandidate> pool)
            {
                // Roulette selection, run under the caller's lock on a non-empty pool. For weights
                // 1, 2, 1 the total is 4. A roll of 2.5 passes 1, reaches 3 at index 1, and picks
                // it.
                double total = 0;
                for (int i = 0; i < pool.Count; i++)
                {
                    total += pool[i].Weight;
                }

                double roll = _rng.NextDouble() * total;
                double acc = 0;

                for (int i = 0; i < pool.Count; i++)
                {
                    acc += pool[i].Weight;
                    if (acc >= roll)
                    {
                        var selected = pool[i];
                        int last = pool.Count - 1;
                        // The last entry is swapped into the gap before removal, so the removal
                        // costs O(1) but pool order changes.
                        pool[i] = pool[last];
                        pool.RemoveAt(last);
                        return selected;
                    }
                }

                // Fallback for when rounding leaves the running sum just below the roll.
                return pool[^1];
            }

            // ==================== IVibeEnumerable (old feed) ====================
            public event Action? NewBatchLoadStart;
            /// <summary>
            /// Raised when a page comes back short or the request fails.
            /// </summary>
            public event Action? OnLoadLastVibe;
            /// <summary>
            /// Receives the non-null songs of each non-empty page.
            /// </summary>
            public event Action<List<NewMusic>>? OnGotNewItems;

            /// <summary>
            /// _served counts history entries already delivered. _requesting is 1 while a request
            /// runs.
            /// </summary>
            private int _served;
            private int _requesting;

            /// <summary>
            /// The next page of amount songs through the events; a short page also announces the
            /// end. A request while one runs is ignored.
            /// </summary>
            public async void RequestMoreVibes(int amount = 5)
            {
                // Exchange returns the previous flag, so a 1 means another request is still
                // running and this one returns at once.
                if (Interlocked.Exchange(ref _requesting, 1) == 1) return;
                try
                {
                    NewBatchLoadStart?.Invoke();
                    var page = (await GetItems(_served, amount)).ToList();
                    // The next request starts right after the entries already delivered.
                    _served += page.Count;
                    if (page.Count > 0) OnGotNewItems?.Invoke(page.Select(c => c.Music).Where(m => m != null).ToList());
                    // A short page means the pool ran dry, so the feed announces its end.
                    if (page.Count < amount) OnLoadLastVibe?.Invoke();
                }
                catch (Exception e)
                {
                    Debugg.WriteLine("Vibez page failed: " + e.Message);
                    // Any failure also ends the feed for listeners, including a failure raised
                    // inside an event handler.
                    OnLoadLastVibe?.Invoke();
                }
                finally
                {
                    // The flag is cleared even after a failure, so later requests are accepted
                    // again.
                    Interlocked.Exchange(ref _requesting, 0);
                }
            }
        }
    }
}
