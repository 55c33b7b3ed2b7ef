/*
 * Keeps a list of items in a JSON save file and writes the whole list back after each change,
 * unless the caller passes false to defer the write.
 */
namespace ELRIBEX.Components.Data
{
    public class ListSaveFile<TValue> : SaveFile<List<TValue>> where TValue : class
    {
        private List<TValue> List;
        /// <summary>
        /// Returns the live list, not a copy.
        /// </summary>
        public List<TValue> Values { get => List; }
        public ListSaveFile(string filePath) : base(filePath)
        {
            Load();
            // An absent or unreadable file starts an empty list.
            List = GetSaveData() ?? new();
        }

        public void Add(TValue value, bool SaveAfter = true)
        {
            List.Add(value);
            SetSaveData(Values, SaveAfter);
        }

        public void Remove(TValue value, bool SaveAfter = true)
        {
            List.Remove(value);
            SetSaveData(Values, SaveAfter);
        }

        public void RemoveAt(int index, bool SaveAfter = true)
        {
            List.RemoveAt(index);
            SetSaveData(Values, SaveAfter);
        }
    }
}
