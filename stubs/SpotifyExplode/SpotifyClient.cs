// Stand-in for SpotifyExplode: searches the stand-in service's catalog over HTTP.
using System.Net.Http.Json;
using System.Text.Json;
using SpotifyExplode.Albums;
using SpotifyExplode.Artists;
using SpotifyExplode.Search;
using SpotifyExplode.Tracks;

namespace SpotifyExplode
{
    public class SpotifyClient
    {
        public SpotifyClient() : this(new HttpClient()) { }

        public SpotifyClient(HttpClient http) => Search = new SearchClient(http);

        public SearchClient Search { get; }
    }
}

namespace SpotifyExplode.Artists
{
    public class Artist
    {
        public string Name { get; set; }
    }
}

namespace SpotifyExplode.Albums
{
    public class Album
    {
        public string Name { get; set; }
    }
}

namespace SpotifyExplode.Tracks
{
    public readonly struct TrackId
    {
        private TrackId(string value) => Value = value;

        public string Value { get; }

        /// <summary>Accepts a bare id, spotify:track:{id} or a .../track/{id} address.</summary>
        public static TrackId? TryParse(string text)
        {
            text = text?.Trim();
            if (string.IsNullOrEmpty(text))
                return null;

            var at = text.IndexOf("/track/", StringComparison.OrdinalIgnoreCase);
            var start = at >= 0 ? at + "/track/".Length
                : text.StartsWith("spotify:track:", StringComparison.OrdinalIgnoreCase) ? "spotify:track:".Length : 0;
            var id = text[start..].Split('?', '#', '/')[0];

            return id.Length > 0 && id.All(char.IsAsciiLetterOrDigit) ? new TrackId(id) : null;
        }

        public static TrackId Parse(string text) => TryParse(text) ?? throw new ArgumentException($"Invalid Spotify track id or URL '{text}'", nameof(text));

        public override string ToString() => Value;
    }

    public class ExternalIds
    {
        public string IsrcCode { get; set; }
    }

    public class Track
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public List<Artist> Artists { get; set; } = [];
        public Album Album { get; set; }
        public long DurationMs { get; set; }
        public ExternalIds ExternalIds { get; set; }
        public int Popularity { get; set; }
        public bool Explicit { get; set; }
    }
}

namespace SpotifyExplode.Search
{
    public class TrackSearchResult : Track { }

    public class SearchClient
    {
        /// <summary>A song entry of the service's catalog, only the fields used here.</summary>
        private class CatalogSong
        {
            public string Id { get; set; }
            public string Title { get; set; }
            public string[] Artists { get; set; }
            public string Album { get; set; }
            public string Isrc { get; set; }
            public long? DurationMs { get; set; }
            public int? Popularity { get; set; }
            public bool? Explicit { get; set; }
        }

        private static readonly JsonSerializerOptions json = new(JsonSerializerDefaults.Web);
        private readonly HttpClient http;

        internal SearchClient(HttpClient http) => this.http = http;

        /// <summary>
        /// Spotify's field filters are read here: track:/artist:/album: become plain words, and
        /// isrc:CODE keeps only the songs with that ISRC (the service's search does not look at
        /// ISRCs, so those queries ask it for a wider list and filter it).
        /// </summary>
        public async Task<List<TrackSearchResult>> GetTracksAsync(string query, int offset = 0, int limit = 20, CancellationToken cancellationToken = default)
        {
            string isrc = null;
            var words = new List<string>();
            foreach (var word in (query ?? string.Empty).Split(' ', StringSplitOptions.RemoveEmptyEntries))
            {
                var colon = word.IndexOf(':');
                var field = colon > 0 ? word[..colon].ToLowerInvariant() : null;
                if (field == "isrc")
                    isrc = word[(colon + 1)..];
                else if (field is "track" or "artist" or "album")
                    words.Add(word[(colon + 1)..]);
                else
                    words.Add(word);
            }

            var baseUrl = (Environment.GetEnvironmentVariable("ELRIBEX_SERVICES_URL") ?? "http://127.0.0.1:5187").TrimEnd('/');
            // Spotify applies an isrc: filter across its whole catalog, but here a song with that
            // ISRC is found only if it is among the first 1000 hits for the other words.
            var wanted = isrc is null ? offset + limit : 1000;
            var url = $"{baseUrl}/catalog/search?q={Uri.EscapeDataString(string.Join(' ', words.Where(w => w.Length > 0)))}&limit={wanted}";

            var songs = await http.GetFromJsonAsync<List<CatalogSong>>(url, json, cancellationToken) ?? [];

            return songs
                .Where(s => isrc is null || string.Equals(s.Isrc, isrc, StringComparison.OrdinalIgnoreCase))
                .Skip(offset)
                .Take(limit)
                .Select(s => new TrackSearchResult
                {
                    Id = s.Id,
                    Title = s.Title,
                    Artists = (s.Artists ?? []).Select(name => new Artist { Name = name }).ToList(),
                    Album = s.Album is null ? null : new Album { Name = s.Album },
                    DurationMs = s.DurationMs ?? 0,
                    ExternalIds = new ExternalIds { IsrcCode = s.Isrc },
                    Popularity = s.Popularity ?? 0,
                    Explicit = s.Explicit ?? false,
                })
                .ToList();
        }
    }
}
