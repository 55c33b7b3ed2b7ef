/*
 * Keeps small string-to-string maps on disk as encrypted JSON files. A generic base turns a value
 * into UTF-8 JSON, encrypts it with a key chosen by each subclass, writes it to a path chosen by
 * each subclass, and reverses those steps on load. Two lazily created single instances reuse that
 * base for dictionaries with case-insensitive keys. One of them stores serialized music results
 * under a fingerprint of a file's path, size and last write time. Its static helpers each read the
 * whole file, change one entry and write the whole file back, all under one shared lock.
 */
using JadShazamAPI.Components.New;
using ELRIBEX.Components.Helpers;
using ELRIBEX.Components.Scripts;
using Newtonsoft.Json;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace ELRIBEX.Components.Data
{
    /// <summary>
    /// Cache whose data is a string-to-string map; the constructor is private, so the only instance
    /// is the one handed out by Instance.
    /// </summary>
    public sealed class AiDetectionCache : EncryptedFile<Dictionary<string, string>>
    {
        private static AiDetectionCache _instance;
        private static readonly object _lock = new object();

        public static AiDetectionCache Instance
        {
            get
            {
                // The outer check skips the lock once the instance exists; the inner check stops
                // two threads that both saw null from each creating an instance.
                if (AiDetectionCache._instance == null)
                {
                    lock (AiDetectionCache._lock)
                    {
                        if (AiDetectionCache._instance == null)
                            AiDetectionCache._instance = new AiDetectionCache();
                    }
                }
                return AiDetectionCache._instance;
            }
        }

        private AiDetectionCache()
        {
        }

        protected override string GetEncrptionKey() => "<AI_DETECTION_CACHE_KEY>";

        protected override string GetSaveFilePath() => Path.Combine(Files.DataFolder, "ai_detection_cache.dat");

        protected override Dictionary<string, string> GetSaveData() => (Dictionary<string, string>)null;

        /// <summary>
        /// Loads the AI detection cache from the encrypted file.
        /// </summary>
        public Dictionary<string, string> LoadCache() => this.Load(new Dictionary<string, string>((IEqualityComparer<string>)StringComparer.OrdinalIgnoreCase)) ?? new Dictionary<string, string>((IEqualityComparer<string>)StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Saves the AI detection cache to the encrypted file.
        /// </summary>
        /// <param name="cache">The cache dictionary to save.</param>
        public void SaveCache(Dictionary<string, string> cache) => this.Save(cache);
    }

    /// <summary>
    /// Base for a value of reference type T stored as UTF-8 JSON, encrypted with the subclass's key
    /// and kept at the subclass's path; Load and both Save overloads go through the same three
    /// steps in opposite directions.
    /// </summary>
    public abstract class EncryptedFile<T> where T : class?
    {
        protected abstract string GetEncrptionKey();

        protected abstract string GetSaveFilePath();

        protected abstract T GetSaveData();

        /// <summary>
        /// Returns defaultValue when the file is absent or when reading, decrypting or parsing
        /// throws; otherwise it returns the deserialized value, which is itself null if the file
        /// holds the JSON literal null, so callers that need a non-null result must check again.
        /// </summary>
        public T? Load(T defaultValue = null)
        {
            string saveFilePath = this.GetSaveFilePath();
            if (File.Exists(saveFilePath))
            {
                try
                {
                    string str = Encoding.UTF8.GetString(Encryption.DecryptData(File.ReadAllBytes(saveFilePath), this.GetEncrptionKey()));
                    return JsonConvert.DeserializeObject<T>(str);
                }
                catch (Exception ex)
                {
                }
            }
            return defaultValue;
        }

        /// <summary>
        /// Replaces the whole file with the given value; File.WriteAllBytes is the last step, so a
        /// failure while serializing or encrypting leaves the old file untouched, and no exception
        /// reaches the caller.
        /// </summary>
        public void Save(T value)
        {
            T obj = value;
            try
            {
                string json = JsonConvert.SerializeObject((object)obj);
                byte[] data = Encryption.EncryptData(Encoding.UTF8.GetBytes(json), this.GetEncrptionKey());
                File.WriteAllBytes(this.GetSaveFilePath(), data);
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Same steps as Save(T), but the value comes from GetSaveData.
        /// </summary>
        public void Save()
        {
            try
            {
                string json = JsonConvert.SerializeObject((object)this.GetSaveData());
                byte[] data = Encryption.EncryptData(Encoding.UTF8.GetBytes(json), this.GetEncrptionKey());
                File.WriteAllBytes(this.GetSaveFilePath(), data);
            }
            catch (Exception ex)
            {
            }
        }
    }

    /// <summary>
    /// Maps a file fingerprint from GetFileHash to the JSON of a NewMusic result, so a result saved
    /// for a file is found again until that file's path, size or last write time changes.
    /// </summary>
    public sealed class FileIdentificationCache : EncryptedFile<Dictionary<string, string>>
    {
        private static FileIdentificationCache _instance;
        private static readonly object _lock = new object();
        /// <summary>
        /// Separate from _lock, which only guards creating the instance; this one serializes the
        /// load-change-save cycles of the static helpers below.
        /// </summary>
        private static readonly object _cacheLock = new object();

        public static FileIdentificationCache Instance
        {
            get
            {
                if (FileIdentificationCache._instance == null)
                {
                    lock (FileIdentificationCache._lock)
                    {
                        if (FileIdentificationCache._instance == null)
                            FileIdentificationCache._instance = new FileIdentificationCache();
                    }
                }
                return FileIdentificationCache._instance;
            }
        }

        private FileIdentificationCache()
        {
        }

        protected override string GetEncrptionKey() => "<FILE_IDENTIFICATION_CACHE_KEY>";

        protected override string GetSaveFilePath() => Path.Combine(Files.DataFolder, "file_identification_cache.dat");

        protected override Dictionary<string, string> GetSaveData() => (Dictionary<string, string>)null;

        /// <summary>
        /// Loads the cache from the encrypted file.
        /// </summary>
        /// <returns>Dictionary mapping file hashes to JSON-serialized NewMusic results.</returns>
        public Dictionary<string, string> LoadCache() => this.Load(new Dictionary<string, string>((IEqualityComparer<string>)StringComparer.OrdinalIgnoreCase)) ?? new Dictionary<string, string>((IEqualityComparer<string>)StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Saves the cache to the encrypted file.
        /// </summary>
        /// <param name="cache">The cache dictionary to save.</param>
        public void SaveCache(Dictionary<string, string> cache) => this.Save(cache);

        /// <summary>
        /// Hashes a description of the file, not its contents: the path, the byte length and the
        /// last UTC write time in round-trip format, joined by "|", then SHA-256 of the UTF-8 text.
        /// For example, a 1000-byte file at C:\a.mp3 hashes "C:\a.mp3|1000|" followed by its write
        /// time, so renaming, resizing or touching the file gives a new key.
        /// </summary>
        public static string GetFileHash(string filePath)
        {
            try
            {
                // A missing file yields an empty string rather than a hash.
                if (!File.Exists(filePath))
                    return string.Empty;
                FileInfo fileInfo = new FileInfo(filePath);
                string s = $"{filePath}|{fileInfo.Length}|{fileInfo.LastWriteTimeUtc:O}";
                using (SHA256 shA256 = SHA256.Create())
                {
                    byte[] hash = shA256.ComputeHash(Encoding.UTF8.GetBytes(s));
                    // Two lowercase hex characters per byte, so the 32-byte digest becomes a
                    // 64-character key.
                    StringBuilder stringBuilder = new StringBuilder(hash.Length * 2);
                    foreach (byte num in hash)
                        stringBuilder.Append(num.ToString("x2"));
                    return stringBuilder.ToString();
                }
            }
            catch
            {
                // If reading the file's details fails, the key falls back to a hash of the path
                // alone, and if that also fails, to the raw path, so no exception leaves this
                // method.
                try
                {
                    using (SHA256 sha256 = SHA256.Create())
                    {
                        byte[] hash = sha256.ComputeHash(Encoding.UTF8.GetBytes(filePath));
                        StringBuilder stringBuilder = new StringBuilder(hash.Length * 2);
                        foreach (byte num in hash)
                            stringBuilder.Append(num.ToString("x2"));
                        return stringBuilder.ToString();
                    }
                }
                catch
                {
                    return filePath;
                }
            }
        }

        /// <summary>
        /// Returns null when the path is blank, the file is gone, no entry matches the current
        /// fingerprint, or any step throws; otherwise the stored JSON is turned back into a
        /// NewMusic. Each call decrypts and parses the whole cache file.
        /// </summary>
        public static NewMusic TryGetCachedResult(string filePath)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(filePath) || !File.Exists(filePath))
                    return null;
                string hash = GetFileHash(filePath);
                // Loading inside the lock keeps this read from seeing the file while SaveResult or
                // RemoveCachedResult is rewriting it.
                lock (_cacheLock)
                {
                    if (Instance.LoadCache().TryGetValue(hash, out string json) && !string.IsNullOrWhiteSpace(json))
                        return JsonConvert.DeserializeObject<NewMusic>(json);
                }
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// Adds or replaces the entry under the file's current fingerprint; entries stored under
        /// earlier fingerprints of the same file stay in the cache.
        /// </summary>
        public static void SaveResult(string filePath, NewMusic music)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(filePath) || music == null)
                    return;
                string hash = GetFileHash(filePath);
                lock (_cacheLock)
                {
                    // Load, change and save happen under one lock, so two concurrent saves cannot
                    // both start from the same old dictionary and lose one of the two entries.
                    Dictionary<string, string> cache = Instance.LoadCache();
                    string json = JsonConvert.SerializeObject((object)music);
                    cache[hash] = json;
                    Instance.SaveCache(cache);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Removes only the entry under the file's current fingerprint, and rewrites the file only
        /// when Remove reports that an entry was there.
        /// </summary>
        public static void RemoveCachedResult(string filePath)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(filePath))
                    return;
                string hash = GetFileHash(filePath);
                lock (_cacheLock)
                {
                    Dictionary<string, string> cache = Instance.LoadCache();
                    if (cache.Remove(hash))
                        Instance.SaveCache(cache);
                }
            }
            catch
            {
            }
        }
    }
}
