// Stand-in for JadShazamAPI's history lists (recognised, liked and temporary songs), newest first.
using JadShazamAPI.Components.New;

namespace JadShazamAPI
{
    public class MusicList
    {
        private readonly List<NewMusic> musics = [];
        private readonly object listLock = new();
        private readonly Action<MusicList> onChanged;

        /// <summary>False for the temporary list, which is never written to disk.</summary>
        public bool IsSaveable { get; }

        /// <summary>Raised after every change of the list.</summary>
        public event EventHandler Changed;

        internal MusicList(bool isSaveable, Action<MusicList> onChanged)
        {
            IsSaveable = isSaveable;
            this.onChanged = onChanged;
        }

        /// <summary>A snapshot of the songs, newest first.</summary>
        public List<NewMusic> GetMusicList()
        {
            lock (listLock)
                return [.. musics];
        }

        public int GetMusicAmount()
        {
            lock (listLock)
                return musics.Count;
        }

        public bool Contains(NewMusic music) => Find(music) != null;

        /// <summary>The stored song that shares an id with <paramref name="music"/> (or is it).</summary>
        public NewMusic Find(NewMusic music)
        {
            if (music == null)
                return null;
            lock (listLock)
                return musics.FirstOrDefault(x => ReferenceEquals(x, music)) ?? musics.FirstOrDefault(x => x.MatchesId(music));
        }

        public NewMusic Find(string id)
        {
            if (string.IsNullOrWhiteSpace(id))
                return null;
            lock (listLock)
                return musics.FirstOrDefault(x => x.MatchesId(id));
        }

        internal List<NewMusic> FindAll(NewMusic music)
        {
            lock (listLock)
                return musics.Where(x => ReferenceEquals(x, music) || x.MatchesId(music)).ToList();
        }

        /// <summary>Puts the song first; a song already in the list is added again (use <see cref="RemoveDuplicatesAsync"/>).</summary>
        public void Add(NewMusic music)
        {
            if (music == null)
                return;
            lock (listLock)
                musics.Insert(0, music);
            Raise();
        }

        /// <summary>Adds the song unless a song with one of its ids is stored; true when added.</summary>
        public bool AddIfNotExists(NewMusic music)
        {
            if (music == null)
                return false;
            lock (listLock)
            {
                if (musics.Any(x => ReferenceEquals(x, music) || x.MatchesId(music)))
                    return false;
                musics.Insert(0, music);
            }
            Raise();
            return true;
        }

        /// <summary>Puts the songs first, in their order.</summary>
        public void AddRange(IEnumerable<NewMusic> items)
        {
            var list = items?.Where(x => x != null).ToList() ?? [];
            if (list.Count == 0)
                return;
            lock (listLock)
                musics.InsertRange(0, list);
            Raise();
        }

        /// <summary>Adds, in their order, the songs not stored yet (nor earlier in <paramref name="items"/>).</summary>
        public void AddRangeIfNotExists(List<NewMusic> items)
        {
            var added = new List<NewMusic>();
            lock (listLock)
            {
                foreach (var m in items ?? [])
                    if (m != null && !musics.Concat(added).Any(x => ReferenceEquals(x, m) || x.MatchesId(m)))
                        added.Add(m);
                musics.InsertRange(0, added);
            }
            if (added.Count > 0)
                Raise();
        }

        /// <summary>Removes the song and every stored copy of it (same id); true when something was removed.</summary>
        public bool Remove(NewMusic music)
        {
            if (music == null)
                return false;
            int removed;
            lock (listLock)
                removed = musics.RemoveAll(x => ReferenceEquals(x, music) || x.MatchesId(music));
            if (removed > 0)
                Raise();
            return removed > 0;
        }

        public void SetMusicList(IEnumerable<NewMusic> items)
        {
            lock (listLock)
            {
                musics.Clear();
                musics.AddRange(items?.Where(x => x != null) ?? []);
            }
            Raise();
        }

        /// <summary>Keeps the newest copy of each song, filling its missing values from the older copies.</summary>
        public Task RemoveDuplicatesAsync() => Task.Run(() =>
        {
            int before;
            lock (listLock)
            {
                before = musics.Count;
                var kept = new List<NewMusic>();
                foreach (var m in musics)
                {
                    var first = kept.FirstOrDefault(x => x.MatchesId(m));
                    if (first == null)
                    {
                        kept.Add(m);
                        continue;
                    }
                    var merged = m.Clone();
                    merged.MergeToThis(first);
                    first.CopyFrom(merged, false);
                }
                musics.Clear();
                musics.AddRange(kept);
            }
            Raise();
        });

        internal void LoadWithoutRaising(IEnumerable<NewMusic> items)
        {
            lock (listLock)
            {
                musics.Clear();
                musics.AddRange(items);
            }
        }

        private void Raise()
        {
            onChanged?.Invoke(this);
            Changed?.Invoke(this, EventArgs.Empty);
        }
    }
}
