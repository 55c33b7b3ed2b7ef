// Stand-in for JadShazamAPI's OtherInfo (extra song values by key) and MusicGetterItem (what a Shazam lookup needs).
using Newtonsoft.Json.Linq;

namespace JadShazamAPI.Components.New
{
    public class OtherInfo : Dictionary<string, object>
    {
        /// <summary>Reads a value as <typeparamref name="T"/>, converting what JSON loading left as strings or numbers.</summary>
        public bool TryGet<T>(string key, out T value)
        {
            value = default;
            if (key == null || !TryGetValue(key, out var raw) || raw == null)
                return false;
            if (raw is T t)
            {
                value = t;
                return true;
            }
            try
            {
                value = (raw as JToken ?? JToken.FromObject(raw)).ToObject<T>();
                return value != null;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

    /// <summary>The ids and names a Shazam/Apple lookup of one song starts from.</summary>
    public class MusicGetterItem
    {
        public string ShazamId { get; set; }
        public string AppleId { get; set; }
        public string ISRC { get; set; }
        public string Title { get; set; }
        public string ArtistName { get; set; }

        public bool HasAnyId() => !string.IsNullOrEmpty(ShazamId) || !string.IsNullOrEmpty(AppleId) || !string.IsNullOrEmpty(ISRC);
    }
}
