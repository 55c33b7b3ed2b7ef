// Stands in for the Shazam web API the library calls: HTTP to stubs/Services and its song JSON turned into NewMusic.
using JadShazamAPI.Components.New;
using Newtonsoft.Json.Linq;

namespace JadShazamAPI.Recognition
{
    /// <summary>The recognition service's address and calls. A failed connection throws HttpRequestException (the internet error).</summary>
    public static class ShazamService
    {
        public const string DefaultUrl = "http://127.0.0.1:5187";
        static string baseUrl;
        static readonly HttpClient http = new() { Timeout = TimeSpan.FromSeconds(20) };

        /// <summary>Set to override; otherwise ELRIBEX_SERVICES_URL or the default, read on every call.</summary>
        public static string BaseUrl
        {
            get => (baseUrl ?? Environment.GetEnvironmentVariable("ELRIBEX_SERVICES_URL") ?? DefaultUrl).TrimEnd('/');
            set => baseUrl = value;
        }

        public static string Url(string pathAndQuery) => pathAndQuery.StartsWith("http") ? pathAndQuery : BaseUrl + pathAndQuery;

        /// <summary>GET; null on 404, the body otherwise. Other failures throw.</summary>
        public static async Task<string> GetStringAsync(string pathAndQuery, CancellationToken ct = default)
        {
            using var res = await http.GetAsync(Url(pathAndQuery), ct);
            if (res.StatusCode == System.Net.HttpStatusCode.NotFound) return null;
            res.EnsureSuccessStatusCode();
            return await res.Content.ReadAsStringAsync(ct);
        }

        public static async Task<JToken> GetJsonAsync(string pathAndQuery, CancellationToken ct = default)
        {
            var s = await GetStringAsync(pathAndQuery, ct);
            return s == null ? null : JToken.Parse(s);
        }

        public static async Task<JObject> PostJsonAsync(string path, object body, CancellationToken ct = default)
        {
            var content = new StringContent(JToken.FromObject(body).ToString(Newtonsoft.Json.Formatting.None), System.Text.Encoding.UTF8, "application/json");
            using var res = await http.PostAsync(Url(path), content, ct);
            res.EnsureSuccessStatusCode();
            return JObject.Parse(await res.Content.ReadAsStringAsync(ct));
        }

        /// <summary>Songs from a JSON array of catalog entries.</summary>
        public static List<NewMusic> ToMusics(JToken array) =>
            array is JArray a ? a.OfType<JObject>().Select(ToMusic).ToList() : new();

        /// <summary>A catalog entry as the song model.</summary>
        public static NewMusic ToMusic(JObject s)
        {
            if (s == null) return null;
            string id = (string)s["id"];
            var names = s["artists"]?.Values<string>().ToList() ?? new();
            var ids = s["artistIds"]?.Values<string>().ToList() ?? new();
            var m = new NewMusic
            {
                Id = id,
                ShazamId = id,
                Title = (string)s["title"],
                AppleId = (string)s["appleId"],
                ISRC = (string)s["isrc"],
                ImageUrl = (string)s["imageUrl"],
                Genres = s["genres"]?.Values<string>().ToArray() ?? [],
                IsExplicit = (bool?)s["explicit"],
                Duration = (long?)s["durationMs"] is long ms ? TimeSpan.FromMilliseconds(ms) : null,
                ReleaseYear = ((string)s["releaseDate"])?.Split('-')[0],
                PreviewAudio = s["audio"] != null ? BaseUrl + "/catalog/audio/" + id : null,
                RelatedSongLink = BaseUrl + "/shazam/related/" + id,
                Album = Identifier.Create((string)s["albumId"], (string)s["album"]),
            };
            for (int i = 0; i < names.Count; i++)
                m.Artists.Add(Identifier.Create(i < ids.Count ? ids[i] : "", names[i]));
            m.Links.Shazam = BaseUrl + "/catalog/track/" + id;
            if (!string.IsNullOrEmpty(m.AppleId))
                m.Links.AppleMusic = "https://music.apple.com/us/song/" + m.AppleId;
            return m;
        }
    }
}
