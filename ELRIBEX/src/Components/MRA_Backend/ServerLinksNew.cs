using JadShazamAPI.Components.New;
using System;
using YoutubeExplode.Videos;
using GarmeTo;

namespace ELRIBEX.Components.MRA_Backend
{
    /// <summary>
    /// Every server link the app asks for, on the one base address: env ELRIBEX_SERVICES_URL, else
    /// http://127.0.0.1:5187 (stubs/Services listens there and stands in for the MRA server, LrcLib and LewdHutao).
    /// </summary>
    public static class ServerLinksNew
    {
        public const string DefaultBaseUrl = "http://127.0.0.1:5187";

        private static string baseUrl;

        /// <summary>The base address, without a trailing slash. Setting null returns to the environment/default.</summary>
        public static string BaseUrl
        {
            get => baseUrl ?? (Environment.GetEnvironmentVariable("ELRIBEX_SERVICES_URL") is { Length: > 0 } env ? env : DefaultBaseUrl).TrimEnd('/');
            set => baseUrl = value?.TrimEnd('/');
        }

        public enum LewdHutaoPlatform { Youtube, Musixmatch }

        /// <summary>The app version sent with launch data, so the server can tell which update and messages fit.</summary>
        public static string AppVersion =>
            typeof(ServerLinksNew).Assembly.GetName().Version?.ToString(3) ?? "0.0.0";

        /// <summary>Launch data: one section (type, e.g. StartDataGetter.DataType.Inbox) or All.</summary>
        public static string LaunchData(Enum type, string lang, string osLang) =>
            $"{BaseUrl}/mra/launch".AppendQueryParam(("type", type?.ToString() ?? "All"), ("lang", lang ?? "en"),
                ("osLang", osLang ?? ""), ("version", AppVersion));

        public static string Analytics() => $"{BaseUrl}/mra/analytics";

        /// <summary>MRA lyrics of a song; carries an isrc parameter (LyricsGetter strips it for its fallback).</summary>
        public static string MRALyricsLink(NewMusic music, int durationMs, bool isSynced) =>
            $"{BaseUrl}/mra/lyrics".AppendQueryParam(("title", music?.Title ?? ""), ("artist", music?.ArtistText ?? ""),
                ("duration", durationMs > 0 ? durationMs.ToString() : ""), ("synced", isSynced ? "true" : "false"),
                ("isrc", music?.ISRC ?? ""));

        public static string LrcLib(string artist, string track, int durationSec) => LrcLibLink("get", artist, track, durationSec);

        public static string LrcLibCached(string artist, string track, int durationSec) => LrcLibLink("get-cached", artist, track, durationSec);

        private static string LrcLibLink(string kind, string artist, string track, int durationSec)
        {
            var url = $"{BaseUrl}/lrclib/api/{kind}".AppendQueryParam(("artist_name", artist ?? ""), ("track_name", track ?? ""));
            return durationSec > 0 ? url.AppendQueryParam(("duration", durationSec.ToString())) : url;
        }

        public static string LewdHutao(LewdHutaoPlatform platform, VideoId? id) =>
            $"{BaseUrl}/lewdhutao/{platform.ToString().ToLowerInvariant()}/lyrics".AppendQueryParam(("id", id?.Value ?? ""));

        public static string LewdHutao(LewdHutaoPlatform platform, string artist, string track) =>
            $"{BaseUrl}/lewdhutao/{platform.ToString().ToLowerInvariant()}/lyrics".AppendQueryParam(("title", track ?? ""), ("artist", artist ?? ""));

        /// <summary>Artist data by id (name helps the server when the id is unknown to it).</summary>
        public static string ArtistData(string id, string name) =>
            $"{BaseUrl}/mra/artist".AppendQueryParam(("id", id ?? ""), ("name", name ?? ""));

        /// <summary>A follow-up page of an artist view (top-songs, full-albums, similar-artists); next is the server's own link.</summary>
        public static string ArtistView(string id, string view, string next) =>
            next != null && next.StartsWith("http", StringComparison.OrdinalIgnoreCase) ? next
                : $"{BaseUrl}/mra/artist/{Uri.EscapeDataString(id ?? "")}/{view}".AppendQueryParam(("offset", next ?? "0"));
    }
}
