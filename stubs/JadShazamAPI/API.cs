// Stand-in for JadShazamAPI's API client: only the artist lookup (GetArtistAsync) the old ArtistPage calls.
using JadShazamAPI.Components.New;
using JadShazamAPI.Recognition;

namespace JadShazamAPI
{
    /// <summary>An artist as the lookup gives it.</summary>
    public class Artist
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Genre { get; set; }
    }

    public sealed class API : IDisposable
    {
        /// <summary>
        /// Looks up the artist (the given one, else the song's first artist with an id) through the
        /// iTunes-style lookup of the recognition service; null when there is no id, no such artist
        /// or no connection.
        /// </summary>
        public async Task<Artist> GetArtistAsync(NewMusic music, Identifier artist)
        {
            string id = artist?.Id;
            if (string.IsNullOrWhiteSpace(id))
                id = music?.Artists?.FirstOrDefault(a => !string.IsNullOrWhiteSpace(a.Id))?.Id;
            if (string.IsNullOrWhiteSpace(id))
                return null;
            try
            {
                var json = await ShazamService.GetJsonAsync("/itunes/lookup?id=" + Uri.EscapeDataString(id));
                var found = json?["results"]?.FirstOrDefault(r => (string)r["wrapperType"] == "artist");
                return found == null ? null : new Artist { Id = (string)found["artistId"], Name = (string)found["artistName"], Genre = (string)found["primaryGenreName"] };
            }
            catch (HttpRequestException)
            {
                return null;
            }
        }

        public void Dispose() { }
    }
}
