/*
 * Stores a list of playlist data objects as an encrypted file in the data folder through the
 * EncryptedFile base, with one lazily created instance.
 */
using Lepo.i18n;
using ELRIBEX.Components.Helpers;
using ValnerioPlaylistData = ELRIBEX.New_2026.MRA_Playlists.MraPlaylistData;
using System.IO;

namespace ELRIBEX.Components.Data
{
    /// <summary>
    /// Local encrypted cache for playlists fetched remotely.
    /// </summary>
    public class VALNERIOPlaylistLocalCache : EncryptedFile<List<ValnerioPlaylistData>>
    {
        private static VALNERIOPlaylistLocalCache _instance;

        public static VALNERIOPlaylistLocalCache Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_lock)
                    {
                        if (_instance == null)
                            _instance = new VALNERIOPlaylistLocalCache();
                    }
                }
                return _instance;
            }
        }
        static readonly object _lock = new();

        private VALNERIOPlaylistLocalCache() { }

        protected override string GetEncrptionKey() =>
            "<PLAYLIST_CACHE_KEY>";

        protected override string GetSaveFilePath() =>
            Path.Combine(Files.DataFolder, "playlists_cache.dat");

        protected override List<ValnerioPlaylistData>? GetSaveData() => null;

        /// <summary>
        /// Passes null as the default, so callers get null both when no file exists and when it
        /// cannot be read or parsed; CacheExists can tell the first case apart.
        /// </summary>
        public List<ValnerioPlaylistData>? Load() => Load(null);

        public void SavePlaylists(List<ValnerioPlaylistData> playlists)
        {
            // A null list is ignored, so this method never overwrites the file with the JSON
            // literal null.
            if (playlists != null)
                Save(playlists);
        }

        public bool CacheExists() => File.Exists(GetSaveFilePath());
    }
}
