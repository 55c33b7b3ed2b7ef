// Stands in for the song data of the outside servers: the catalog folder (catalog.json and audio files beside it).
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;
using JadShazamAPI.Recognition;

namespace Services
{
    /// <summary>One song of catalog.json. ArtistIds/AlbumId are derived from the names unless given.</summary>
    public class Song
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public List<string> Artists { get; set; } = new();
        public string Album { get; set; }
        public string Isrc { get; set; }
        public string AppleId { get; set; }
        public List<string> Genres { get; set; } = new();
        public long? DurationMs { get; set; }
        public string ReleaseDate { get; set; }
        public string ImageUrl { get; set; }
        public int? Popularity { get; set; }
        public bool? Explicit { get; set; }
        public string Audio { get; set; }
        public List<string> Related { get; set; } = new();
        public string Lyrics { get; set; }
        public string SyncedLyrics { get; set; }

        List<string> artistIds;
        string albumId;
        public List<string> ArtistIds { get => artistIds ?? Artists.Select(Catalog.StableId).ToList(); set => artistIds = value; }
        public string AlbumId { get => albumId ?? (string.IsNullOrEmpty(Album) ? null : Catalog.StableId(Album + "\n" + Artists.FirstOrDefault())); set => albumId = value; }

        [JsonExtensionData] public Dictionary<string, JsonElement> Extra { get; set; }
    }

    /// <summary>The songs of the catalog folder and the fingerprints of its audio files, read once at start.</summary>
    public class Catalog
    {
        public static readonly string[] AudioExtensions = [".wav", ".mp3", ".m4a", ".aac", ".wma", ".flac", ".ogg"];
        public static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web)
        {
            DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
            ReadCommentHandling = JsonCommentHandling.Skip,
            AllowTrailingCommas = true,
        };

        public string Folder { get; }
        public List<Song> Songs { get; } = new();
        public FingerprintIndex Index { get; } = new();

        public Catalog(string folder, Action<string> log = null)
        {
            Folder = Path.GetFullPath(folder);
            string file = Path.Combine(Folder, "catalog.json");
            if (File.Exists(file))
                Songs.AddRange(JsonSerializer.Deserialize<List<Song>>(File.ReadAllText(file), Json)?.Where(s => s?.Id != null) ?? []);
            if (!Directory.Exists(Folder)) return;
            foreach (var path in Directory.GetFiles(Folder).Where(p => AudioExtensions.Contains(Path.GetExtension(p).ToLowerInvariant())).OrderBy(p => p))
            {
                string name = Path.GetFileName(path);
                var song = Songs.FirstOrDefault(s => string.Equals(s.Audio, name, StringComparison.OrdinalIgnoreCase));
                if (song == null)
                {
                    // an audio file no entry names becomes a song titled by its file name
                    song = new Song { Id = Path.GetFileNameWithoutExtension(name), Title = Path.GetFileNameWithoutExtension(name), Audio = name };
                    Songs.Add(song);
                }
                try
                {
                    var samples = AudioDecoder.DecodeFile(path);
                    song.DurationMs ??= (long)(samples.Length * 1000.0 / AudioFingerprint.SampleRate);
                    Index.Add(song.Id, AudioFingerprint.Compute(samples));
                }
                catch (Exception e)
                {
                    log?.Invoke($"catalog: cannot index {name}: {e.Message}");
                }
            }
            log?.Invoke($"catalog: {Songs.Count} songs, {Index.Count} fingerprinted, from {Folder}");
        }

        public Song Find(string id) => id == null ? null : Songs.FirstOrDefault(s => s.Id == id);

        /// <summary>A song by any of its ids (catalog id, Apple id, ISRC).</summary>
        public Song FindAny(string id, string appleId, string isrc) =>
            Find(id)
            ?? (string.IsNullOrEmpty(appleId) ? null : Songs.FirstOrDefault(s => s.AppleId == appleId))
            ?? (string.IsNullOrEmpty(isrc) ? null : Songs.FirstOrDefault(s => string.Equals(s.Isrc, isrc, StringComparison.OrdinalIgnoreCase)));

        /// <summary>Songs whose title/artists/album contain every word (run of letters and digits) of q, best first (title hits, then popularity).</summary>
        public List<Song> Search(string q, int limit)
        {
            var words = Regex.Split(q ?? "", @"[^\p{L}\p{N}]+").Where(w => w.Length > 0).ToArray();
            if (words.Length == 0) return new();
            return Songs
                .Select(s => (s, text: string.Join(' ', [s.Title, .. s.Artists, s.Album ?? ""])))
                .Where(x => words.All(w => x.text.Contains(w, StringComparison.OrdinalIgnoreCase)))
                .OrderByDescending(x => string.Equals(x.s.Title, q.Trim(), StringComparison.OrdinalIgnoreCase))
                .ThenByDescending(x => words.Count(w => x.s.Title.Contains(w, StringComparison.OrdinalIgnoreCase)))
                .ThenByDescending(x => x.s.Popularity ?? 0)
                .Take(limit).Select(x => x.s).ToList();
        }

        /// <summary>The song's "related" list; without one, other songs sharing an artist or a genre.</summary>
        public List<Song> Related(Song song, int limit)
        {
            var list = song.Related.Select(Find).Where(s => s != null).ToList();
            if (list.Count == 0)
                list = Songs.Where(s => s != song && (s.Artists.Intersect(song.Artists, StringComparer.OrdinalIgnoreCase).Any()
                        || s.Genres.Intersect(song.Genres, StringComparer.OrdinalIgnoreCase).Any()))
                    .OrderByDescending(s => s.Artists.Intersect(song.Artists, StringComparer.OrdinalIgnoreCase).Count())
                    .ThenByDescending(s => s.Popularity ?? 0).ToList();
            return list.Take(limit).ToList();
        }

        /// <summary>A 9-digit id computed from a name, the same on every start.</summary>
        public static string StableId(string name)
        {
            uint h = 2166136261;
            foreach (char c in (name ?? "").ToLowerInvariant()) h = (h ^ c) * 16777619;
            return (100000000 + h % 900000000).ToString();
        }
    }
}
