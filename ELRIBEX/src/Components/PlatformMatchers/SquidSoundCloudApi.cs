/*
 * Fetches SoundCloud's home page, takes the absolute https script URLs from its script tags, and
 * scans those scripts from last to first for a quoted 32-character client id. SearchAsync needs
 * that id, so callers run GetClientIdAsync first and then pass its result into each search, which
 * returns the response's collection array of tracks.
 */
using System.Net.Http;
using System.Text.RegularExpressions;
using GarmeTo;
using Newtonsoft.Json.Linq;

namespace ELRIBEX.Components.PlatformMatchers
{
    /// <summary>
    /// SoundCloud's own web API: a client id read from the site's scripts, and the raw track
    /// search (api-v2). Every failure gives null.
    /// </summary>
    public static class SquidSoundCloudApi
    {
        private static readonly Regex ScriptRegex = new("<script[^>]+src=\"(https://[^\"]+\\.js)\"", RegexOptions.Compiled);
        /// <summary>
        /// Matches client_id followed by ':' or '=', then exactly 32 letters or digits in double
        /// quotes; group 1 is the id.
        /// </summary>
        private static readonly Regex ClientIdRegex = new("client_id\\s*[:=]\\s*\"([a-zA-Z0-9]{32})\"", RegexOptions.Compiled);

        public static async Task<string?> GetClientIdAsync(HttpClient http, CancellationToken cancellationToken = default)
        {
            try
            {
                string page = await http.GetStringAsync("https://soundcloud.com/", cancellationToken);
                // The id sits in one of the last scripts of the page.
                foreach (var script in ScriptRegex.Matches(page).Select(m => m.Groups[1].Value).Reverse())
                {
                    var match = ClientIdRegex.Match(await http.GetStringAsync(script, cancellationToken));
                    // The first script that matches wins; the scripts before it in the page are
                    // never downloaded.
                    if (match.Success) return match.Groups[1].Value;
                }
            }
            catch (Exception ex)
            {
                Debugg.WriteLine("[SquidSoundCloudApi] client id: " + ex.Message);
            }
            // Reached both when no script holds an id and after any failed request.
            return null;
        }

        public static async Task<JArray?> SearchAsync(string query, string clientId, HttpClient http, int limit, CancellationToken cancellationToken = default)
        {
            try
            {
                // Only the query is escaped; the client id and the limit go into the URL as given.
                string url = $"https://api-v2.soundcloud.com/search/tracks?q={Uri.EscapeDataString(query)}&client_id={clientId}&limit={limit}";
                // A body without a "collection" array gives null through the cast; text that is
                // not JSON throws and ends in the catch.
                return JObject.Parse(await http.GetStringAsync(url, cancellationToken))["collection"] as JArray;
            }
            catch (Exception ex)
            {
                Debugg.WriteLine("[SquidSoundCloudApi] search: " + ex.Message);
                return null;
            }
        }
    }
}
