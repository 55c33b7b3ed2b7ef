// Stand-in for SoundCloudExplode: finds tracks and their audio in the stand-in service's catalog over HTTP.
using System.Net;
using System.Net.Http.Json;
using System.Runtime.CompilerServices;
using System.Text.Json;
using SoundCloudExplode.Search;
using SoundCloudExplode.Tracks;
using SoundCloudExplode.Users;

namespace SoundCloudExplode
{
    public class SoundCloudClient
    {
        public string ClientId { get; private set; }
        public bool IsInitialized => ClientId is not null;
        public TrackClient Tracks { get; } = new();
        public SearchClient Search { get; } = new();

        /// <summary>The service needs no key, so each client just takes a fresh id of its own.</summary>
        public Task InitializeAsync()
        {
            // SoundCloudExplode fetches a client id from SoundCloud at this point, while this stub
            // makes no request, so initializing cannot fail.
            ClientId = Guid.NewGuid().ToString("N");
            return Task.CompletedTask;
        }
    }

    /// <summary>A song entry of the service's catalog, only the fields used here.</summary>
    internal class CatalogSong
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public string[] Artists { get; set; }
        public long? DurationMs { get; set; }
        public string Audio { get; set; }
    }

    internal static class Catalog
    {
        private static readonly HttpClient http = new();
        internal static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);

        internal static string BaseUrl => (Environment.GetEnvironmentVariable("ELRIBEX_SERVICES_URL") ?? "http://127.0.0.1:5187").TrimEnd('/');

        /// <summary>Null for 404; other failures throw HttpRequestException with the status in its message.</summary>
        internal static async Task<T> GetAsync<T>(string path, CancellationToken cancellationToken = default)
        {
            using var response = await http.GetAsync(BaseUrl + path, cancellationToken);
            if (response.StatusCode == HttpStatusCode.NotFound)
                return default;

            response.EnsureSuccessStatusCode();
            return await response.Content.ReadFromJsonAsync<T>(Json, cancellationToken);
        }

        internal static T ToTrack<T>(CatalogSong song) where T : Track, new()
        {
            if (!long.TryParse(song?.Id, out var id))
                return null;

            var track = new T
            {
                Id = id,
                Title = song.Title,
                Duration = song.DurationMs,
                PermalinkUrl = new Uri($"{BaseUrl}/catalog/track/{id}"),
                User = song.Artists?.Length > 0 ? new User { Username = song.Artists[0] } : null,
                Media = new Media(),
            };

            if (!string.IsNullOrEmpty(song.Audio))
            {
                // Only ALLOW is ever set, or null for a song without audio, whereas SoundCloud
                // also reports policies such as SNIP and BLOCK.
                track.Policy = "ALLOW";
                // A single progressive transcoding is offered, and it points straight at the audio
                // file, where SoundCloud lists HLS and progressive streams behind its API
                // addresses.
                track.Media.Transcodings.Add(new Transcoding
                {
                    Url = $"{BaseUrl}/catalog/audio/{id}",
                    Duration = song.DurationMs,
                    Quality = "sq",
                    Format = new Format { Protocol = "progressive", MimeType = MimeType(song.Audio) },
                });
            }

            return track;
        }

        private static string MimeType(string file) => Path.GetExtension(file).ToLowerInvariant() switch
        {
            ".mp3" => "audio/mpeg",
            ".m4a" or ".mp4" or ".aac" => "audio/mp4",
            ".ogg" or ".opus" => "audio/ogg",
            ".wav" => "audio/wav",
            ".flac" => "audio/flac",
            _ => "application/octet-stream",
        };
    }
}

namespace SoundCloudExplode.Users
{
    public class User
    {
        public string Username { get; set; }
    }
}

namespace SoundCloudExplode.Tracks
{
    public class Track
    {
        public long Id { get; set; }
        public string Title { get; set; }
        /// <summary>Milliseconds.</summary>
        public long? Duration { get; set; }
        /// <summary>The catalog counts no plays, so this stays null.</summary>
        public long? PlaybackCount { get; set; }
        public User User { get; set; }
        public string Policy { get; set; }
        public Media Media { get; set; }
        /// <summary>The track's page; TrackClient.GetAsync reads it back.</summary>
        public Uri PermalinkUrl { get; set; }
    }

    public class Media
    {
        public List<Transcoding> Transcodings { get; set; } = [];
    }

    public class Transcoding
    {
        public string Url { get; set; }
        /// <summary>Milliseconds.</summary>
        public long? Duration { get; set; }
        public string Quality { get; set; }
        public Format Format { get; set; }
    }

    public class Format
    {
        public string Protocol { get; set; }
        public string MimeType { get; set; }
    }

    public class TrackClient
    {
        /// <summary>
        /// Reads a track address of the form {base}/catalog/track/{id}; any other address, or an
        /// unknown id, gives null.
        /// </summary>
        public async Task<Track> GetAsync(string url, CancellationToken cancellationToken = default)
        {
            var prefix = Catalog.BaseUrl + "/catalog/track/";
            if (url is null || !url.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                return null;

            var id = url[prefix.Length..].Split('?', '#', '/')[0];
            if (!long.TryParse(id, out _))
                return null;

            var song = await Catalog.GetAsync<CatalogSong>("/catalog/track/" + id, cancellationToken);
            return song is null ? null : Catalog.ToTrack<Track>(song);
        }

        /// <summary>A progressive transcoding's address is the audio file itself; no other protocol is served.</summary>
        public Task<string> GetDownloadUrlAsync(Transcoding transcoding, CancellationToken cancellationToken = default) =>
            Task.FromResult(transcoding?.Format?.Protocol == "progressive" ? transcoding.Url : null);
    }
}

namespace SoundCloudExplode.Search
{
    public class TrackSearchResult : Track { }

    public class SearchClient
    {
        public async IAsyncEnumerable<TrackSearchResult> GetTracksAsync(string query, int limit = 50, [EnumeratorCancellation] CancellationToken cancellationToken = default)
        {
            var songs = await Catalog.GetAsync<List<CatalogSong>>($"/catalog/search?q={Uri.EscapeDataString(query ?? string.Empty)}&limit={limit}", cancellationToken);
            foreach (var song in songs ?? [])
            {
                if (Catalog.ToTrack<TrackSearchResult>(song) is { } track)
                    yield return track;
            }
        }
    }
}

namespace SoundCloudExplode.Exceptions
{
    public class TrackUnavailableException : Exception
    {
        public TrackUnavailableException(string message) : base(message) { }
    }
}
