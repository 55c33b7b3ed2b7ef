// Stand-in for JadShazamAPI's CompressedSaveFile: a song list kept as GZip-compressed JSON, read from an old plain file once.
using System.IO.Compression;
using System.Text;
using GarmeTo;
using JadShazamAPI.Components.New;
using Newtonsoft.Json;

namespace JadShazamAPI.Components
{
    public class CompressedSaveFile
    {
        public string NewPath { get; }
        public string OldPath { get; }

        /// <summary>True when the last <see cref="Load"/> found only the old file.</summary>
        public bool LoadedFromOldPath { get; private set; }

        private readonly object fileLock = new();

        public CompressedSaveFile(string newPath, string oldPath)
        {
            NewPath = newPath;
            OldPath = oldPath;
        }

        /// <summary>The songs in the new file, else in the old one (plain or compressed JSON), else none.</summary>
        public List<NewMusic> Load()
        {
            LoadedFromOldPath = false;
            lock (fileLock)
            {
                var list = Read(NewPath);
                if (list == null && (list = Read(OldPath)) != null)
                    LoadedFromOldPath = true;
                return list ?? [];
            }
        }

        /// <summary>Writes the songs compressed to the new path, through a temporary file so a failed write keeps the last save.</summary>
        public void Save(IEnumerable<NewMusic> musics)
        {
            if (string.IsNullOrEmpty(NewPath))
                return;
            string json = JsonConvert.SerializeObject(musics.ToList());
            lock (fileLock)
            {
                string dir = Path.GetDirectoryName(Path.GetFullPath(NewPath));
                Directory.CreateDirectory(dir);
                string tmp = NewPath + ".tmp";
                using (var file = File.Create(tmp))
                using (var gzip = new GZipStream(file, CompressionLevel.Optimal))
                    gzip.Write(Encoding.UTF8.GetBytes(json));
                File.Move(tmp, NewPath, true);
            }
        }

        private static List<NewMusic> Read(string path)
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
                return null;
            try
            {
                byte[] bytes = File.ReadAllBytes(path);
                if (bytes.Length >= 2 && bytes[0] == 0x1f && bytes[1] == 0x8b)
                {
                    using var gzip = new GZipStream(new MemoryStream(bytes), CompressionMode.Decompress);
                    using var output = new MemoryStream();
                    gzip.CopyTo(output);
                    bytes = output.ToArray();
                }
                var list = JsonConvert.DeserializeObject<List<NewMusic>>(Encoding.UTF8.GetString(bytes));
                return list?.Where(x => x != null).ToList() ?? [];
            }
            catch (Exception ex) when (ex is IOException or InvalidDataException or JsonException or UnauthorizedAccessException)
            {
                Debugg.WriteLine($"Could not read {path}: {ex.Message}");
                // Kept aside, so the next save does not destroy what could still be recovered.
                try { File.Copy(path, path + ".unreadable", true); } catch (IOException) { }
                return null;
            }
        }
    }
}
