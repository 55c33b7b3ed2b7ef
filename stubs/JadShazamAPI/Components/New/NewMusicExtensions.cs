// Stand-in for JadShazamAPI's NewMusicExtensions (id helpers around the song model).
using System.Text.RegularExpressions;

namespace JadShazamAPI.Components.New
{
    public static partial class NewMusicExtensions
    {
        public enum MissingValuesTolerence
        {
            Normal,
            Lenient,
            Strict,
        }

        /// <summary>The track id in a Shazam link ("…/track/123/…" or "…/song/123/…"), or the link itself when it is only digits.</summary>
        public static string GetShazamId(string shazamUrl)
        {
            if (string.IsNullOrWhiteSpace(shazamUrl))
                return "";
            var m = Regex.Match(shazamUrl, @"/(?:track|song)/(\d+)");
            return m.Success ? m.Groups[1].Value : Regex.IsMatch(shazamUrl.Trim(), @"^\d+$") ? shazamUrl.Trim() : "";
        }

        /// <summary>The song id in an Apple Music link ("?i=123" or ".../song/name/123").</summary>
        public static string GetAppleId(string appleUrl)
        {
            if (string.IsNullOrWhiteSpace(appleUrl))
                return "";
            var m = Regex.Match(appleUrl, @"[?&]i=(\d+)");
            if (!m.Success)
                m = Regex.Match(appleUrl, @"/song/(?:[^/?]+/)?(\d+)");
            return m.Success ? m.Groups[1].Value : "";
        }

        public static Identifier ToIdentifierFromId(this string id) => Identifier.Create(id, "");
    }
}
