/*
 * Builds artist links with ServerLinksNew and fetches them through GetAsync, which turns the reply
 * envelope's data into app types. The profile is read as ArtistResponse.Root and converted by its
 * GetData. Each paged view goes through GetPage, which reads the data as ViewData and maps each
 * item to a card. A page's Next is passed back as nextUrl to fetch the following page.
 */
using ELRIBEX.Components.MRA_Backend.Types;
using JadShazamAPI.Components.New;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ELRIBEX.Components.MRA_Backend
{
    public static partial class MRA_API
    {
        /// <summary>Artist pages of the MRA server: the profile (ArtistResponse.Root) and its paged views.</summary>
        public static class Artist
        {
            /// <summary>The artist of a song: the selected artist id, else the song's first artist (by id, and by name).</summary>
            public static Task<MRAAPIResponse<Types.Artist>> GetArtistData(NewMusic music, string? selectedArtistId)
            {
                var first = music?.Artists?.FirstOrDefault();
                // The name always comes from the first artist, and the id does too when no artist
                // was selected. A null song gives null for both.
                return GetArtistData(first?.Name, string.IsNullOrEmpty(selectedArtistId) ? first?.Id : selectedArtistId);
            }

            public static Task<MRAAPIResponse<Types.Artist>> GetArtistData(string name, string id) =>
                GetAsync(ServerLinksNew.ArtistData(id, name), e => e.GetData<ArtistResponse.Root>()?.GetData());

            /// <summary>
            /// ArtistView uses a nextUrl starting with "http" as it is; any other value is sent as
            /// the offset, with null meaning "0".
            /// </summary>
            public static Task<MRAAPIResponse<Page<NewMusic>>> GetMoreTopSongs(string artistId, string nextUrl) =>
                GetPage<ArtistResponse.InnerSong.Root, NewMusic>(ServerLinksNew.ArtistView(artistId, "top-songs", nextUrl), s => s.GetCardData());

            public static Task<MRAAPIResponse<Page<AlbumCard>>> GetMoreAlbums(string artistId, string nextUrl, string view) =>
                GetPage<ArtistResponse.AlbumItem, AlbumCard>(ServerLinksNew.ArtistView(artistId, view, nextUrl), a => a.GetCardData());

            public static Task<MRAAPIResponse<Page<ArtistCard>>> GetMoreSimilarArtists(string artistId, string nextUrl) =>
                GetPage<ArtistResponse.InnerArtist.Root, ArtistCard>(ServerLinksNew.ArtistView(artistId, "similar-artists", nextUrl), a => a.GetCardData());

            /// <summary>A view page ({ data: [...], next }) turned into app cards; items that fail to convert are left out.</summary>
            private static Task<MRAAPIResponse<Page<TCard>>> GetPage<TItem, TCard>(string url, System.Func<TItem, TCard> toCard) =>
                GetAsync(url, e =>
                {
                    // A null view leaves Data null, while GetAsync still copies the envelope's
                    // success and error fields.
                    var view = e.GetData<ArtistResponse.ViewData<TItem>>();
                    if (view == null)
                        return null;
                    var items = new List<TCard>();
                    foreach (var item in view.data ?? [])
                    {
                        // A conversion that returns null or throws drops only that item: ten items
                        // with two failing give a page of eight.
                        try { if (toCard(item) is { } card) items.Add(card); }
                        catch (System.Exception) { }
                    }
                    return new Page<TCard> { Items = items, Next = view.next };
                });
        }
    }
}
