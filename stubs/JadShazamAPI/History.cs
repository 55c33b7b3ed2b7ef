// Stand-in for JadShazamAPI's History: the recognised and liked songs saved on disk, and a temporary in-memory list.
using GarmeTo;
using JadShazamAPI.Components;
using JadShazamAPI.Components.New;

namespace JadShazamAPI
{
    /// <summary>How far <see cref="History.EditMusic"/> reaches: <see cref="All"/> also writes the files, <see cref="Temporary"/> only edits the loaded songs.</summary>
    public enum MusicEditType
    {
        All,
        Temporary,
    }

    public class History
    {
        public static History Instance { get; private set; }

        private readonly CompressedSaveFile historyFile;
        private readonly CompressedSaveFile likedFile;
        private readonly MusicSearch search;
        private readonly object saveLock = new();

        public MusicList MusicHistory { get; }
        public MusicList LikedHistory { get; }
        public MusicList TemporaryHistory { get; }

        /// <summary>True when a list was read from its old file this start; the next save writes it to the new file.</summary>
        public bool MigrateFromOldMusic { get; }

        /// <summary>Loads both files and becomes <see cref="Instance"/>.</summary>
        public History(CompressedSaveFile history, CompressedSaveFile liked, MusicSearch search)
        {
            historyFile = history;
            likedFile = liked;
            this.search = search ?? new MusicSearch();
            MusicHistory = new MusicList(true, OnListChanged);
            LikedHistory = new MusicList(true, OnListChanged);
            TemporaryHistory = new MusicList(false, null);

            var likedSongs = likedFile?.Load() ?? [];
            foreach (var m in likedSongs)
                m.IsLiked = true;
            var musics = historyFile?.Load() ?? [];
            foreach (var m in musics)
                m.IsLiked = likedSongs.Any(l => l.MatchesId(m));
            LikedHistory.LoadWithoutRaising(likedSongs);
            MusicHistory.LoadWithoutRaising(musics);
            MigrateFromOldMusic = historyFile?.LoadedFromOldPath == true || likedFile?.LoadedFromOldPath == true;
            Debugg.WriteLine($"History loaded: {musics.Count} songs, {likedSongs.Count} liked{(MigrateFromOldMusic ? ", from the old files" : "")}");
            Instance = this;
        }

        private void OnListChanged(MusicList list) => Save();

        /// <summary>Writes the history and liked lists.</summary>
        public void Save()
        {
            lock (saveLock)
            {
                try
                {
                    historyFile?.Save(MusicHistory.GetMusicList());
                    likedFile?.Save(LikedHistory.GetMusicList());
                }
                catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
                {
                    Debugg.WriteLine("Could not save the history: " + ex.Message);
                }
            }
        }

        /// <summary>Adds the song to the history unless it is there already.</summary>
        public bool AddIfNotExists(NewMusic music) => MusicHistory.AddIfNotExists(music);

        /// <summary>True when the history or the liked list holds the song (the parts written to disk).</summary>
        public bool IsInSaveablePart(NewMusic music) => MusicHistory.Contains(music) || LikedHistory.Contains(music);

        /// <summary>Every loaded copy of the song: the liked, history and temporary ones.</summary>
        private List<NewMusic> Copies(NewMusic music) =>
            LikedHistory.FindAll(music).Concat(MusicHistory.FindAll(music)).Concat(TemporaryHistory.FindAll(music)).Distinct().ToList();

        private NewMusic FindLocal(string id) => LikedHistory.Find(id) ?? MusicHistory.Find(id) ?? TemporaryHistory.Find(id);

        /// <summary>The song with this id from the lists, or else from the search (then kept in the temporary list).</summary>
        public async Task<NewMusic> SearchMusicAsync(string id)
        {
            if (string.IsNullOrWhiteSpace(id))
                return null;
            if (FindLocal(id) is { } local)
                return local;
            var found = await search.SearchAsync(id);
            if (found != null)
                TemporaryHistory.AddIfNotExists(found);
            return found;
        }

        /// <summary>Runs <paramref name="edit"/> on the song and on each loaded copy of it; with <see cref="MusicEditType.All"/> the files are written after.</summary>
        public void EditMusic(NewMusic music, Action<NewMusic> edit, MusicEditType type = MusicEditType.All)
        {
            if (music == null || edit == null)
                return;
            var copies = Copies(music);
            if (!copies.Contains(music))
                copies.Insert(0, music);
            foreach (var m in copies)
                edit(m);
            if (type == MusicEditType.All && copies.Any(IsInSaveablePart))
                Save();
        }

        /// <summary>Likes or unlikes the loaded song with this id.</summary>
        public void ChangeLikeState(string id, bool liked)
        {
            var music = FindLocal(id);
            if (music != null)
                SetLiked(music, liked);
        }

        /// <summary>Likes or unlikes the song (adding it to the liked list or removing it) and saves.</summary>
        public Task ChangeLikeState(NewMusic music, bool liked)
        {
            if (music == null)
                return Task.CompletedTask;
            return Task.Run(() => SetLiked(music, liked));
        }

        private void SetLiked(NewMusic music, bool liked)
        {
            foreach (var m in Copies(music).Append(music))
                m.IsLiked = liked;
            if (liked)
                LikedHistory.AddIfNotExists(music);
            else
                LikedHistory.Remove(music);
        }
    }
}
