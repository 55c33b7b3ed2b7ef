// Stand-in for JadShazamAPI's Link/Links (a song's per-platform links).
namespace JadShazamAPI.Components.New
{
    public enum Link
    {
        Shazam,
        Apple,
        SongAppleMusic,
        OpenSpotify,
        Youtube,
        YOUTUBEVIDEOID,
        SoundCloud,
        Deezer,
        LyricFind,
    }

    /// <summary>Links of one song by platform; the named properties read and write their entries.</summary>
    public class Links : Dictionary<Link, string>
    {
        public string Shazam { get => Get(Link.Shazam); set => Set(Link.Shazam, value); }
        public string Spotify { get => Get(Link.OpenSpotify); set => Set(Link.OpenSpotify, value); }
        public string AppleMusic { get => Get(Link.SongAppleMusic) ?? Get(Link.Apple); set => Set(Link.SongAppleMusic, value); }
        public string Deezer { get => Get(Link.Deezer); set => Set(Link.Deezer, value); }
        public string Youtube => Get(Link.Youtube)
            ?? (Get(Link.YOUTUBEVIDEOID) is { } id ? "https://www.youtube.com/watch?v=" + id : null);
        public string SoundCloud => Get(Link.SoundCloud);

        private string Get(Link link) => TryGet(link, out var v) ? v : null;

        /// <summary>True when a non-empty link is stored for the platform.</summary>
        public bool TryGet(Link link, out string value)
        {
            value = TryGetValue(link, out var v) && !string.IsNullOrWhiteSpace(v) ? v : null;
            return value != null;
        }

        public bool Has(Link link, out string value) => TryGet(link, out value);

        /// <summary>Stores the link; an empty value removes it.</summary>
        public void Set(Link link, string value)
        {
            if (string.IsNullOrWhiteSpace(value))
                Remove(link);
            else
                this[link] = value;
        }

        /// <summary>Copies every link of <paramref name="other"/> into these, replacing the same platforms.</summary>
        public void Merge(Links other)
        {
            if (other == null)
                return;
            foreach (var kv in other)
                Set(kv.Key, kv.Value);
        }
    }
}
