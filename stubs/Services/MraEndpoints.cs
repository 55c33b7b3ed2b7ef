// Stands in for the maker's MRA server (launch data, analytics, MRA lyrics, artist data) and the LrcLib/LewdHutao lyrics APIs.
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Services
{
    /// <summary>
    /// The MRA-server stand-in. Every answer is computed from the request, the settings file (mra.json) and the
    /// catalog. Supporter status is always "not a supporter"; only in-process code (a test) can grant it, through
    /// <see cref="GrantSupporter"/>: no endpoint does.
    /// </summary>
    public class MraServer
    {
        readonly Catalog catalog;
        readonly JsonObject settings;
        readonly Dictionary<string, DateTime> supporters = new();
        readonly List<JsonObject> events = new();

        public MraServer(Catalog catalog, string settingsPath)
        {
            this.catalog = catalog;
            settings = File.Exists(settingsPath) ? JsonNode.Parse(File.ReadAllText(settingsPath),
                documentOptions: new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip })?.AsObject() ?? new() : new();
        }

        /// <summary>The settings file: env ELRIBEX_MRA_SETTINGS, else the catalog folder's mra.json, else the one beside the program.</summary>
        public static string DefaultSettingsPath(string catalogPath)
        {
            var env = Environment.GetEnvironmentVariable("ELRIBEX_MRA_SETTINGS");
            if (!string.IsNullOrEmpty(env)) return env;
            var inCatalog = Path.Combine(catalogPath ?? "", "mra.json");
            return File.Exists(inCatalog) ? inCatalog : Path.Combine(AppContext.BaseDirectory, "mra.json");
        }

        /// <summary>Analytics events received so far (each with client_id/user_id of its post).</summary>
        public IReadOnlyList<JsonObject> Events { get { lock (events) return events.ToList(); } }

        /// <summary>Test-only: make the user with this uid a supporter until the given time (UTC).</summary>
        public void GrantSupporter(string uid, DateTime expiresUtc) { lock (supporters) supporters[uid] = expiresUtc; }

        public record User(string Uid, string Name, string Email);

        /// <summary>The signed-in user of a request (Authorization: Bearer id-token), null when signed out.</summary>
        public User UserOf(HttpRequest request)
        {
            var auth = request.Headers.Authorization.ToString();
            if (!auth.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase)) return null;
            var token = auth[7..].Trim();
            if (token.Length == 0) return null;
            var known = (settings["users"] as JsonArray)?.OfType<JsonObject>().FirstOrDefault(u => (string)u["token"] == token);
            return known != null ? new User((string)known["uid"] ?? Catalog.StableId(token), (string)known["name"], (string)known["email"])
                : new User("u" + Catalog.StableId(token), null, null);
        }

        public bool IsSupporter(User user)
        {
            if (user == null) return false;
            lock (supporters) return supporters.TryGetValue(user.Uid, out var until) && until > DateTime.UtcNow;
        }

        string Base(HttpRequest r) => $"{r.Scheme}://{r.Host}";

        /// <summary>A settings string with {base} replaced by the address the request came to.</summary>
        string Text(JsonNode node, HttpRequest r) => node?.GetValueKind() == JsonValueKind.String ? ((string)node).Replace("{base}", Base(r)) : node?.ToJsonString();

        /// <summary>A per-language text ({"en": ..., "de": ...} or a plain string): lang, else "en", else the first.</summary>
        static string Pick(JsonNode node, string lang)
        {
            if (node is not JsonObject o) return node?.GetValueKind() == JsonValueKind.String ? (string)node : null;
            return (string)(o[lang ?? "en"] ?? o["en"] ?? o.FirstOrDefault().Value);
        }

        /// <summary>"1.2.3" → the app's Version shape ({ version: [1,2,3], VersionTag, ChangeLog }).</summary>
        static JsonObject VersionJson(string text, int stage, string changeLog)
        {
            var parts = new JsonArray();
            foreach (var p in (text ?? "0").Split('.')) parts.Add(int.TryParse(p, out var n) ? n : 0);
            return new JsonObject { ["version"] = parts, ["VersionTag"] = stage, ["ChangeLog"] = changeLog ?? "" };
        }

        /// <summary>Launch data: the sections asked for by type (All = every one), for the request's language and user.</summary>
        public JsonObject LaunchData(HttpRequest r, string type, string lang, string osLang)
        {
            var langs = (settings["languages"] as JsonArray)?.Select(x => (string)x).ToList() ?? ["en"];
            string chosen = langs.Contains(lang) ? lang : langs.Contains(osLang) ? osLang : "en";
            var user = UserOf(r);
            bool all = string.IsNullOrEmpty(type) || type.Equals("All", StringComparison.OrdinalIgnoreCase);
            bool Want(string t) => all || string.Equals(type, t, StringComparison.OrdinalIgnoreCase);
            var root = new JsonObject();

            if (Want("Update"))
            {
                var update = new JsonObject();
                if (settings["update"] is JsonObject u)
                    foreach (var (k, v) in u) update[k] = Text(v, r);
                var log = new JsonArray();
                foreach (var v in (settings["versions"] as JsonArray)?.OfType<JsonObject>() ?? [])
                    log.Add(VersionJson((string)v["version"], (int?)v["stage"] ?? 3, Pick(v["changeLog"], chosen)));
                update["UpdateChangeLog"] = log;
                root["update"] = update;
            }
            if (Want("DynamicValues"))
            {
                var dv = new JsonObject();
                if (settings["dynamicValues"] is JsonObject d)
                    foreach (var (k, v) in d) dv[k] = Text(v, r);
                root["dynamicValues"] = dv;
            }
            if (Want("UserInfo") || Want("Subscription"))
            {
                root["user"] = user == null ? null : new JsonObject
                {
                    ["uid"] = user.Uid, ["name"] = user.Name, ["email"] = user.Email, ["picture"] = null,
                    ["aiUsage"] = new JsonObject
                    {
                        ["used"] = Events.Count(e => (string)e["user_id"] == user.Uid && (string)e["name"] == "ai_request"),
                        ["limit"] = IsSupporter(user) ? -1 : (int?)settings["freeAiRequests"] ?? 0,
                    },
                };
            }
            if (Want("Subscription"))
            {
                DateTime until = default;
                bool supporter = IsSupporter(user) && supporters.TryGetValue(user.Uid, out until);
                // billing stand-in: an expired, empty plan (= not a supporter) unless a test granted one
                root["subscription"] = user == null ? null : new JsonObject
                {
                    ["plan"] = supporter ? "polar_supporter" : "",
                    ["supporter_type"] = supporter ? "supporter_1" : null,
                    ["plan_expires_at"] = supporter ? until.ToString("o") : "",
                };
            }
            if (Want("Playlist"))
                root["playlists"] = new JsonObject { ["userPlaylists"] = new JsonArray() };
            if (Want("Messages"))
            {
                var list = new JsonArray();
                foreach (var m in (settings["messages"] as JsonArray)?.OfType<JsonObject>() ?? [])
                {
                    var close = Pick(m["close"], chosen);
                    list.Add(new JsonObject
                    {
                        ["id"] = (string)m["id"],
                        ["version"] = VersionJson((string)m["version"], 3, ""),
                        ["type"] = (int?)m["type"] ?? 1,
                        ["MessageContent"] = Pick(m["text"], chosen),
                        ["leftPrimary"] = true,
                        ["leftButton"] = close == null ? null : new JsonObject { ["Text"] = close, ["OnClick"] = 0 },
                        ["rightButton"] = m["url"] == null ? null : new JsonObject { ["Text"] = Pick(m["open"], chosen) ?? "Open", ["OnClick"] = 1, ["OnClickData"] = Text(m["url"], r) },
                    });
                }
                root["messages"] = list;
            }
            if (Want("Language"))
                root["language"] = new JsonObject { ["code"] = chosen, ["requested"] = lang, ["available"] = new JsonArray(langs.Select(l => (JsonNode)l).ToArray()) };
            if (Want("Inbox"))
            {
                var items = new JsonArray();
                foreach (var i in (settings["inbox"] as JsonArray)?.OfType<JsonObject>() ?? [])
                    items.Add(new JsonObject
                    {
                        ["id"] = (string)i["id"], ["date"] = (string)i["date"], ["url"] = Text(i["url"], r),
                        ["title"] = Pick(i["title"], chosen), ["body"] = Pick(i["body"], chosen),
                    });
                root["inbox"] = new JsonObject { ["items"] = items };
            }
            return root;
        }

        /// <summary>Stores the events of an analytics post ({client_id, user_id, events:[{name, params}]}); false when it is no such post.</summary>
        public bool RecordAnalytics(string body)
        {
            JsonObject post;
            try { post = JsonNode.Parse(body ?? "") as JsonObject; } catch (JsonException) { return false; }
            if (post?["events"] is not JsonArray list) return false;
            lock (events)
                foreach (var e in list.OfType<JsonObject>().Where(e => e["name"] != null))
                    events.Add(new JsonObject { ["client_id"] = post["client_id"]?.DeepClone(), ["user_id"] = post["user_id"]?.DeepClone(), ["name"] = e["name"].DeepClone(), ["params"] = e["params"]?.DeepClone() });
            return true;
        }

        /// <summary>The catalog song with this ISRC, else the one whose title (and first artist, when given) match.</summary>
        public Song FindSong(string isrc, string title, string artist, int? durationSec = null)
        {
            if (!string.IsNullOrEmpty(isrc))
                return catalog.Songs.FirstOrDefault(s => string.Equals(s.Isrc, isrc, StringComparison.OrdinalIgnoreCase));
            return catalog.Songs.FirstOrDefault(s => string.Equals(s.Title, title?.Trim(), StringComparison.OrdinalIgnoreCase)
                && (string.IsNullOrWhiteSpace(artist) || s.Artists.Any(a => artist.Contains(a, StringComparison.OrdinalIgnoreCase)))
                && (durationSec is not > 0 || s.DurationMs is null || Math.Abs(s.DurationMs.Value / 1000.0 - durationSec.Value) <= 2));
        }

        /// <summary>The song whose catalog entry carries this extra field value (e.g. "youtubeId").</summary>
        public Song FindByExtra(string field, string value) =>
            catalog.Songs.FirstOrDefault(s => s.Extra != null && s.Extra.TryGetValue(field, out var v) && v.ValueKind == JsonValueKind.String && v.GetString() == value);

        public static IResult Envelope(JsonNode data) => Results.Json(new JsonObject { ["success"] = true, ["data"] = data });

        public static IResult Fail(int status, string code, string message) =>
            Results.Json(new JsonObject { ["success"] = false, ["error"] = message, ["error_code"] = code }, statusCode: status);

        // ---------- artist data (the shape of ArtistResponse.Root) ----------

        List<Song> SongsOf(string artistId) => catalog.Songs.Where(s => s.ArtistIds.Contains(artistId)).OrderByDescending(s => s.Popularity ?? 0).ToList();

        JsonObject SongJson(HttpRequest r, Song s) => new()
        {
            ["id"] = s.AppleId ?? s.Id, ["type"] = "songs",
            ["attributes"] = new JsonObject
            {
                ["name"] = s.Title, ["artistName"] = string.Join(", ", s.Artists), ["albumName"] = s.Album, ["isrc"] = s.Isrc,
                ["durationInMillis"] = (int)(s.DurationMs ?? 0), ["releaseDate"] = s.ReleaseDate,
                ["genreNames"] = new JsonArray(s.Genres.Select(g => (JsonNode)g).ToArray()),
                ["hasLyrics"] = !string.IsNullOrEmpty(s.Lyrics), ["hasTimeSyncedLyrics"] = !string.IsNullOrEmpty(s.SyncedLyrics),
                ["url"] = $"{Base(r)}/album/{Slug(s.Album)}/{s.AlbumId ?? "0"}?i={s.AppleId ?? s.Id}",
            },
        };

        JsonObject AlbumJson(IGrouping<string, Song> album) => new()
        {
            ["id"] = album.Key, ["type"] = "albums",
            ["attributes"] = new JsonObject
            {
                ["name"] = album.First().Album, ["artistName"] = string.Join(", ", album.First().Artists), ["trackCount"] = album.Count(),
                ["releaseDate"] = album.Max(s => s.ReleaseDate), ["isSingle"] = album.Count() == 1,
                ["genreNames"] = new JsonArray(album.SelectMany(s => s.Genres).Distinct().Select(g => (JsonNode)g).ToArray()),
            },
        };

        static string Slug(string name) => string.Join("-", (name ?? "album").ToLowerInvariant().Split(' ', StringSplitOptions.RemoveEmptyEntries));

        /// <summary>One page (offset, 10 a page) of an artist view; next is the link of the following page or null.</summary>
        public JsonObject View(HttpRequest r, string artistId, string view, int offset)
        {
            var songs = SongsOf(artistId);
            List<JsonNode> items = view switch
            {
                "top-songs" => songs.Select(s => (JsonNode)SongJson(r, s)).ToList(),
                "full-albums" => songs.Where(s => s.AlbumId != null).GroupBy(s => s.AlbumId).Select(g => (JsonNode)AlbumJson(g)).ToList(),
                "similar-artists" => catalog.Songs.Where(s => songs.Any(m => m.Genres.Intersect(s.Genres).Any() || m.Artists.Intersect(s.Artists).Any()))
                    .SelectMany(s => s.Artists.Zip(s.ArtistIds)).Where(a => a.Second != artistId).DistinctBy(a => a.Second)
                    .Select(a => (JsonNode)new JsonObject { ["id"] = a.Second, ["type"] = "artists", ["attributes"] = new JsonObject { ["name"] = a.First } }).ToList(),
                _ => [],
            };
            const int size = 10;
            var page = items.Skip(offset).Take(size).Select(n => n.DeepClone()).ToArray();
            return new JsonObject
            {
                ["data"] = new JsonArray(page),
                ["next"] = offset + size < items.Count ? $"{Base(r)}/mra/artist/{artistId}/{view}?offset={offset + size}" : null,
            };
        }

        /// <summary>The artist by id, or by name when the id is unknown; null when neither is in the catalog.</summary>
        public JsonObject Artist(HttpRequest r, string id, string name)
        {
            var pair = catalog.Songs.SelectMany(s => s.Artists.Zip(s.ArtistIds))
                .FirstOrDefault(a => a.Second == id || (!string.IsNullOrEmpty(name) && string.Equals(a.First, name, StringComparison.OrdinalIgnoreCase)));
            if (pair.Second == null) return null;
            var songs = SongsOf(pair.Second);
            return new JsonObject
            {
                ["id"] = pair.Second, ["type"] = "artists", ["href"] = $"{Base(r)}/mra/artist?id={pair.Second}",
                ["attributes"] = new JsonObject
                {
                    ["name"] = pair.First, ["artistBio"] = "",
                    ["genreNames"] = new JsonArray(songs.SelectMany(s => s.Genres).Distinct().Select(g => (JsonNode)g).ToArray()),
                },
                ["views"] = new JsonObject
                {
                    ["top-songs"] = View(r, pair.Second, "top-songs", 0),
                    ["full-albums"] = View(r, pair.Second, "full-albums", 0),
                    ["similar-artists"] = View(r, pair.Second, "similar-artists", 0),
                },
                ["socialLinks"] = new JsonObject(),
            };
        }
    }

    public static class MraEndpoints
    {
        public static void MapMra(this WebApplication app, MraServer mra)
        {
            app.MapGet("/mra/launch", (HttpRequest r, string type, string lang, string osLang) =>
                Results.Json(mra.LaunchData(r, type, lang, osLang)));

            app.MapPost("/mra/analytics", async (HttpRequest r) =>
            {
                using var reader = new StreamReader(r.Body);
                return mra.RecordAnalytics(await reader.ReadToEndAsync()) ? Results.NoContent() : Results.BadRequest();
            });

            // MRA lyrics: signed-in supporters only (the client checks too)
            app.MapGet("/mra/lyrics", (HttpRequest r, string title, string artist, int? duration, bool? synced, string isrc) =>
            {
                var user = mra.UserOf(r);
                if (user == null) return MraServer.Fail(401, "UNAUTHORIZED", "Sign in first.");
                if (!mra.IsSupporter(user)) return MraServer.Fail(403, "NOT_SUPPORTER", "Supporters only.");
                var song = mra.FindSong(isrc, title, artist, duration / 1000);
                if (song == null || (string.IsNullOrEmpty(song.Lyrics) && string.IsNullOrEmpty(song.SyncedLyrics)))
                    return MraServer.Fail(404, "NOT_FOUND", "No lyrics for this song.");
                bool isSynced = synced == true && !string.IsNullOrEmpty(song.SyncedLyrics);
                return MraServer.Envelope(new JsonObject
                {
                    ["id"] = song.Id, ["isSynced"] = isSynced, ["lyrics"] = isSynced ? song.SyncedLyrics : song.Lyrics ?? song.SyncedLyrics,
                    ["plainLyrics"] = song.Lyrics, ["syncedLyrics"] = song.SyncedLyrics,
                });
            });

            app.MapGet("/mra/artist", (HttpRequest r, string id, string name) =>
                mra.Artist(r, id, name) is { } a ? MraServer.Envelope(a) : MraServer.Fail(404, "ARTIST_NOT_FOUND", "Artist not found."));

            app.MapGet("/mra/artist/{id}/{view}", (HttpRequest r, string id, string view, int? offset) =>
                mra.Artist(r, id, null) == null ? MraServer.Fail(404, "ARTIST_NOT_FOUND", "Artist not found.")
                    : MraServer.Envelope(mra.View(r, id, view, Math.Max(0, offset ?? 0))));

            // LrcLib's API shape: /api/get and /api/get-cached
            IResult LrcLib(string artist_name, string track_name, int? duration)
            {
                var s = mra.FindSong(null, track_name, artist_name, duration);
                if (s == null || (s.Lyrics == null && s.SyncedLyrics == null))
                    return Results.Json(new JsonObject { ["code"] = 404, ["name"] = "TrackNotFound", ["message"] = "Failed to find specified track" }, statusCode: 404);
                return Results.Json(new JsonObject
                {
                    ["id"] = s.Id, ["trackName"] = s.Title, ["artistName"] = string.Join(", ", s.Artists), ["albumName"] = s.Album,
                    ["duration"] = (s.DurationMs ?? 0) / 1000.0, ["plainLyrics"] = s.Lyrics, ["syncedLyrics"] = s.SyncedLyrics,
                });
            }
            app.MapGet("/lrclib/api/get", LrcLib);
            app.MapGet("/lrclib/api/get-cached", LrcLib);

            // LewdHutao's shape: { data: { lyrics } }; by name, or by a YouTube id the catalog entry carries ("youtubeId")
            app.MapGet("/lewdhutao/{platform}/lyrics", (string platform, string id, string title, string artist) =>
            {
                var s = !string.IsNullOrEmpty(id) ? mra.FindByExtra("youtubeId", id) : mra.FindSong(null, title, artist);
                var text = s?.SyncedLyrics ?? s?.Lyrics;
                return text == null ? Results.Json(new JsonObject { ["message"] = "not found" }, statusCode: 404)
                    : Results.Json(new JsonObject { ["data"] = new JsonObject { ["trackName"] = s.Title, ["artistName"] = string.Join(", ", s.Artists), ["lyrics"] = text } });
            });
        }
    }
}
