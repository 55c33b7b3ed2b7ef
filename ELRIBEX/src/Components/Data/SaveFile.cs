/*
 * Provides JSON file persistence for one value of type T. Derived classes supply the path and the
 * data to write; Save serializes that data to the file, and Load deserializes the file into a
 * cached value that GetLoadedData returns. SaveFile adds a fixed path and a settable SaveData that
 * falls back to the loaded file. Read and write errors are swallowed, and the cached value stays
 * as it was.
 */
using System.IO;
using Newtonsoft.Json;

namespace ELRIBEX.Components.Data
{
    public abstract class SaveFileBase<T> where T : class
    {
        private T? Value;
        protected abstract string GetSaveFilePath();
        protected abstract T? GetSaveData();
        public SaveFileBase()
        {
            Load();
        }
        public T? GetLoadedData()
        {
            return Value;
        }

        protected string GetSaveDataJson()
        {
            var data = GetSaveData();
            // String data is returned as is, not wrapped as a JSON string literal.
            if (data is string value)
                return value;
            return JsonConvert.SerializeObject(data, Formatting.Indented);
        }
        public void Save()
        {
            try
            {
                string json = JsonConvert.SerializeObject(GetSaveData());
                File.WriteAllText(GetSaveFilePath(), json);
                Value = GetSaveData();
            }
            catch (Exception)
            {

            }
        }

        public void Load()
        {
            try
            {
                if (File.Exists(GetSaveFilePath()))
                {
                    var lines = File.ReadAllText(GetSaveFilePath());
                    Value = JsonConvert.DeserializeObject<T>(lines);
                }
            }
            catch (Exception)
            {

            }
        }
    }
    public class SaveFile<TValue> : SaveFileBase<TValue> where TValue : class
    {
        protected readonly string FilePath;
        protected TValue? SaveData;
        public SaveFile(string filePath)
        {
            FilePath = filePath;
            Load();
        }


        protected override TValue? GetSaveData()
        {
            // Fills SaveData lazily from disk on first request; once it is non-null it is returned
            // without rereading the file.
            if (SaveData == null)
            {
                Load();
                SaveData = GetLoadedData();
            }
            return SaveData;
        }

        protected override string GetSaveFilePath()
        {
            return FilePath;
        }

        public void SetSaveData(TValue value, bool saveAfter = true)
        {
            SaveData = value;
            // Passing false only replaces the in-memory data; nothing reaches disk until Save
            // runs.
            if (saveAfter)
            {
                Save();
            }
        }
    }
}
