/*
 * Deserialization shapes for an artist payload read with Newtonsoft.Json, plus converters that
 * turn them into the app's card and Artist objects. Root.GetData is the entry point: it copies
 * links and attributes, builds colors and the image URL from artwork, then converts each view list
 * item by item through the nested GetCardData methods. Songs and similar artists come from the API
 * views, with the scraped lists used only when a view is empty or missing. Albums combine both
 * sources, while latest and featured releases come from views alone. Artwork URLs are templates
 * whose {w} and {h} placeholders are filled with the artwork's width and height.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using JadShazamAPI.Components.Classes;
using JadShazamAPI.Components.New;
using ELRIBEX.Components.Helpers;
using Newtonsoft.Json;

namespace ELRIBEX.Components.MRA_Backend.Types;

/// <summary>
/// Apple API Artist Response
/// </summary>
public class ArtistResponse
{
    /// <summary>
    /// Holds only reference records (id, type, href), with no attributes to build cards from.
    /// </summary>
    public class Albums
    {
        public string href { get; set; }
        public List<Datum> data { get; set; }
    }

    /// <summary>
    /// The url holds {w} and {h} placeholders that the converters below replace with width and
    /// height; bgColor and textColor1 to textColor3 go to JoeColorConverter.GetColorFromHex, while
    /// textColor4 and hasP3 are not read by the converters here.
    /// </summary>
    public class Artwork
    {
        public string bgColor { get; set; }
        public bool hasP3 { get; set; }
        public int height { get; set; }
        public string textColor1 { get; set; }
        public string textColor2 { get; set; }
        public string textColor3 { get; set; }
        public string textColor4 { get; set; }
        public string url { get; set; }
        public int width { get; set; }
    }

    /// <summary>
    /// Read by Root.GetData; artwork feeds both the artist's colors and its image URL.
    /// </summary>
    public class Attributes
    {
        public string artistBio { get; set; }
        public Artwork artwork { get; set; }
        public string bornOrFormed { get; set; }
        public string origin { get; set; }
        public EditorialArtwork editorialArtwork { get; set; }
        public List<string> genreNames { get; set; }
        public string name { get; set; }
        public string url { get; set; }
    }

    public class Datum
    {
        public string id { get; set; }
        public string type { get; set; }
        public string href { get; set; }
    }

    /// <summary>
    /// Has no members, so Newtonsoft skips whatever content appears under editorialArtwork, since
    /// unmapped JSON properties are ignored by default.
    /// </summary>
    public class EditorialArtwork
    {
    }

    /// <summary>
    /// One page of a view: data holds the items and next holds the follow-up URL, which
    /// Root.GetData copies into the Artist for the songs, albums and similar-artists views.
    /// </summary>
    public class ViewData<T>
    {
        public string href { get; set; }
        public string next { get; set; }
        public List<T> data { get; set; }
    }

    public class AlbumItem
    {
        public string id { get; set; }
        public string type { get; set; }
        public string href { get; set; }
        public AlbumItemAttributes attributes { get; set; }

        /// <summary>
        /// Every attributes access uses ?., so a null attributes object still yields a card with
        /// empty strings, TrackCount -1, type "Album" and ReleaseDate MinValue.
        /// </summary>
        internal AlbumCard GetCardData()
        {
            // ReleaseType keeps releaseType when present; otherwise isSingle wins over
            // isCompilation, e.g. releaseType null, isSingle false, isCompilation true gives
            // "Compilation". TrackCount of 0 or less, or null attributes (the lifted comparison is
            // false), becomes -1.
            var card = new AlbumCard
            {
                Id = id,
                Name = attributes?.name ?? "",
                ArtistName = attributes?.artistName ?? "",
                TrackCount = attributes?.trackCount > 0 ? attributes.trackCount : -1,
                PrimaryGenreName = attributes?.genreNames != null ? string.Join(", ", attributes.genreNames) : "",
                ReleaseType = attributes?.releaseType ?? (attributes?.isSingle == true ? "Single" : (attributes?.isCompilation == true ? "Compilation" : "Album")),
                RecordLabel = attributes?.recordLabel ?? "",
                Copyright = attributes?.copyright ?? "",
            };

            // ImageUrl is left at the AlbumCard default when there is no artwork; with url
            // "cover/{w}x{h}.jpg", width 600, height 600 it becomes "cover/600x600.jpg".
            if (attributes?.artwork != null)
                card.ImageUrl = attributes.artwork.url?
                    .Replace("{w}", attributes.artwork.width.ToString())
                    .Replace("{h}", attributes.artwork.height.ToString()) ?? "";

            // DateTime.TryParse uses the current culture and fails on null, so a missing or
            // unreadable date is stored as DateTime.MinValue.
            if (DateTime.TryParse(attributes?.releaseDate, out var date))
                card.ReleaseDate = date;
            else 
                card.ReleaseDate = DateTime.MinValue;

            return card;
        }
    }

    public class AlbumItemAttributes
    {
        public bool isCompilation { get; set; }
        public string name { get; set; }
        public string artistName { get; set; }
        public string releaseDate { get; set; }
        public int trackCount { get; set; }
        public List<string> genreNames { get; set; }
        public bool isExplicit { get; set; }
        public bool isSingle { get; set; }
        public bool isComplete { get; set; }
        public string upc { get; set; }
        public string recordLabel { get; set; }
        public string copyright { get; set; }
        public string url { get; set; }
        public Artwork artwork { get; set; }
        public string releaseType { get; set; }
    }


    /// <summary>
    /// Element shapes for the similar-artists view; Root here is the item type of
    /// Views.similarArtists.
    /// </summary>
    public class InnerArtist
    {
        public class Albums
        {
            public List<Datum> data { get; set; }
        }

        public class Artwork
        {
            public string bgColor { get; set; }
            public bool hasP3 { get; set; }
            public int height { get; set; }
            public string textColor1 { get; set; }
            public string textColor2 { get; set; }
            public string textColor3 { get; set; }
            public string textColor4 { get; set; }
            public string url { get; set; }
            public int width { get; set; }
        }

        public class Attributes
        {
            public Artwork artwork { get; set; }
            public List<string> genreNames { get; set; }
            public string name { get; set; }
            public string url { get; set; }
            public string title { get; set; }
            public string artistBio { get; set; }
            public string bornOrFormed { get; set; }
            public string origin { get; set; }
        }

        public class Datum
        {
            public string id { get; set; }
            public string type { get; set; }
        }

        public class LatestRelease
        {
            public Attributes attributes { get; set; }
            public List<object> data { get; set; }
        }

        public class Meta
        {
            public ViewsMeta views { get; set; }
        }

        public class Relationships
        {
            public Albums albums { get; set; }
        }

        public class Root
        {
            public string id { get; set; }
            public string type { get; set; }
            public Attributes attributes { get; set; }
            public Relationships relationships { get; set; }
            public ViewsMeta views { get; set; }
            public Meta meta { get; set; }

            /// <summary>
            /// Like the album converter, it tolerates null attributes; ImageUrl and Colors are set
            /// only when artwork exists, while Url is always set, falling back to "".
            /// </summary>
            internal ArtistCard GetCardData()
            {
                var card = new ArtistCard
                {
                    Id = id,
                    Name = attributes?.name ?? "",
                    Biography = attributes?.artistBio ?? "",
                    BornOrFormed = attributes?.bornOrFormed ?? "",
                    Origin = attributes?.origin ?? "",
                    Genres = attributes?.genreNames?.ToArray() ?? [],
                    
                };

                if (attributes?.artwork is { } artwork)
                {
                    card.ImageUrl = artwork.url?
                        .Replace("{w}", artwork.width.ToString())
                        .Replace("{h}", artwork.height.ToString()) ?? "";
                    card.Colors = new ResolvedMusicColors()
                    {
                        textColor1 = JoeColorConverter.GetColorFromHex(artwork.textColor1),
                        textColor2 = JoeColorConverter.GetColorFromHex(artwork.textColor2),
                        textColor3 = JoeColorConverter.GetColorFromHex(artwork.textColor3),
                        background = JoeColorConverter.GetColorFromHex(artwork.bgColor)
                    };
                }

                card.Url = attributes?.url ?? "";

                return card;
            }
        }

        public class TopSongs
        {
            public Attributes attributes { get; set; }
            public List<Datum> data { get; set; }
        }

        public class ViewsMeta
        {
            [JsonProperty("latest-release")] public LatestRelease latestrelease { get; set; }

            [JsonProperty("top-songs")] public TopSongs topsongs { get; set; }

            public List<string> order { get; set; }
        }
    }

    /// <summary>
    /// Element shapes for the top-songs view; Root here is the item type of Views.topSongs.
    /// </summary>
    public class InnerSong
    {
        public class Artwork
        {
            public string bgColor { get; set; }
            public bool hasP3 { get; set; }
            public int height { get; set; }
            public string textColor1 { get; set; }
            public string textColor2 { get; set; }
            public string textColor3 { get; set; }
            public string textColor4 { get; set; }
            public string url { get; set; }
            public int width { get; set; }
        }

        public class Attributes
        {
            public string albumName { get; set; }
            public string artistName { get; set; }
            public Artwork artwork { get; set; }
            public string audioLocale { get; set; }
            public List<string> audioTraits { get; set; }
            public string composerName { get; set; }
            public int discNumber { get; set; }
            public int durationInMillis { get; set; }
            public List<string> genreNames { get; set; }
            public bool hasLyrics { get; set; }
            public bool hasTimeSyncedLyrics { get; set; }
            public bool isAppleDigitalMaster { get; set; }
            public bool isMasteredForItunes { get; set; }
            public bool isVocalAttenuationAllowed { get; set; }
            public string isrc { get; set; }
            public string name { get; set; }
            public PlayParams playParams { get; set; }
            public List<Preview> previews { get; set; }
            public string releaseDate { get; set; }
            public int trackNumber { get; set; }
            public string url { get; set; }
        }

        public class PlayParams
        {
            public string id { get; set; }
            public string kind { get; set; }
        }

        public class Preview
        {
            public string url { get; set; }
        }

        public class Root
        {
            public string id { get; set; }
            public string type { get; set; }
            public Attributes attributes { get; set; }
            
            /// <summary>
            /// Captures the digit run that follows /album/&lt;segment&gt;/, e.g.
            /// "x/album/some-name/12345?i=9" gives "12345"; returns null when there is no match,
            /// and Regex.Match throws ArgumentNullException if url is null.
            /// </summary>
            public static string? GetAppleMusicAlbumId(string url)
            {
                var match = Regex.Match(url, @"/album/[^/]+/(\d+)");
                return match.Success ? match.Groups[1].Value : null;
            }

            /// <summary>
            /// Unlike the other converters, attributes is used without ?., so it must be non-null,
            /// and attributes.url must be non-null too because it reaches Regex.Match. IsExplicit
            /// is set to false whatever the data says, and ReleaseYear gets the releaseDate string
            /// exactly as received.
            /// </summary>
            internal NewMusic GetCardData()
            {
                var card = new NewMusic
                {
                    AppleId = id,
                    Album = Identifier.Create(GetAppleMusicAlbumId(attributes.url), attributes.albumName),
                    Artists =
                    {
                        Identifier.FromName(attributes.artistName)
                    },
                    Genres = attributes.genreNames?.ToArray() ?? [],
                    ISRC = attributes.isrc ?? "",
                    Title = attributes.name ?? "",
                    PreviewAudio = attributes.previews?.FirstOrDefault()?.url ?? "",
                    ReleaseYear = attributes.releaseDate ?? "",
                    IsExplicit = false,
                    
                };
                
                // Only positive durations are stored, converted to a TimeSpan, e.g. 215000 ms
                // gives 00:03:35.
                if (attributes.durationInMillis > 0)
                    card.OtherInfo["durationInMilliseconds"] = TimeSpan.FromMilliseconds(attributes.durationInMillis);
                
                // The two lyrics flags are written every time, even when false; the remaining
                // OtherInfo keys appear only when they carry a value.
                card.OtherInfo["hasLyrics"] = attributes.hasLyrics;
                card.OtherInfo["hasTimeSyncedLyrics"] = attributes.hasTimeSyncedLyrics;
                
                // Traits are joined with a bare comma, e.g. ["a","b"] gives "a,b"; a null or empty
                // list adds no key.
                if (attributes.audioTraits?.Count > 0)
                    card.OtherInfo["audioTraits"] = string.Join(",", attributes.audioTraits);
                if (!string.IsNullOrEmpty(attributes.composerName))
                    card.OtherInfo["composerName"] = attributes.composerName;
                if (attributes.trackNumber > 0)
                    card.OtherInfo["trackNumber"] = attributes.trackNumber;

                // If artwork is present, its url must be non-null, since Replace is called on it
                // without ?.
                if (attributes.artwork is { } artwork)
                {
                    card.ImageUrl = artwork.url.Replace("{w}", artwork.width.ToString()).Replace("{h}", artwork.height.ToString());
                    card.Colors = new ResolvedMusicColors()
                    {
                        textColor1 = JoeColorConverter.GetColorFromHex(artwork.textColor1),
                        textColor2 = JoeColorConverter.GetColorFromHex(artwork.textColor2),
                        textColor3 = JoeColorConverter.GetColorFromHex(artwork.textColor3),
                        background = JoeColorConverter.GetColorFromHex(artwork.bgColor)
                    };
                }

                return card;
            }
        }
    }


    /// <summary>
    /// Each scraped song gives a card with one artist Identifier built from the whole artists
    /// string; rank is not carried over.
    /// </summary>
    public class ScrapMusic
    {
        public int rank { get; set; }
        public string title { get; set; }
        public string artists { get; set; }
        public string songId { get; set; }
        public string songUrl { get; set; }
        public string image { get; set; }

        internal NewMusic GetCardData()
        {
            var c = new NewMusic
            {
                AppleId = songId,
                Title = title,
                Artists =
                {
                    Identifier.FromName(artists)
                },
                ImageUrl = image,
                
            };
            
            // The song URL is passed to Links.Set under Link.SongAppleMusic even when it is null.
            c.Links.Set(Link.SongAppleMusic, songUrl);
            
            return c;
        }
    }
    
    // ================= ALBUMS =================

    public class ScrapRelease
    {
        public string title { get; set; }
        public string artist { get; set; }
        public string type { get; set; }
        public string year { get; set; }

        // Identificadors
        public string albumId { get; set; }
        public string albumUrl { get; set; }

        // Multimèdia
        public string image { get; set; }

        // Metadades
        public int trackCount { get; set; }
        public string releaseDate { get; set; }
        public string copyright { get; set; }
        public string[] genres { get; set; }
        public string label { get; set; }

        /// <summary>
        /// Scraped release fields are copied as they are, without null checks on title, artist or
        /// image; label and genres fall back to "".
        /// </summary>
        internal AlbumCard GetCardData()
        {
            var a = new AlbumCard
            {
                Id = albumId,
                TrackCount = trackCount > 0 ? trackCount : -1,
                Name = title,
                ArtistName = artist,
                ImageUrl = image,
                ReleaseType = !string.IsNullOrEmpty(type) ? type : "Album",
                RecordLabel = label ?? "",
                PrimaryGenreName = genres == null ? "" : string.Join(", ", genres),
            };

            // Convertir data a DateTime si existeix
            if (DateTime.TryParse(releaseDate, out var date))
                a.ReleaseDate = date;
            else if (int.TryParse(year, out var yr))
                a.ReleaseDate = new DateTime(yr, 1, 1); // fallback l'any
            else 
                a.ReleaseDate = DateTime.MinValue;

            return a;
        }
    }

    // ================= ARTISTES RELACIONATS =================

    public class ScrapArtist
    {
        public string name { get; set; }
        public string slug { get; set; }
        public string artistId { get; set; }
        public string artistUrl { get; set; }
        public string image { get; set; }

        /// <summary>
        /// A direct field copy; slug is not used.
        /// </summary>
        internal ArtistCard GetCardData()
        {
            var card = new ArtistCard
            {
                Id = artistId,
                Name = name,
                ImageUrl = image,
                Url = artistUrl
            };
            return card;
        }
    }

    // ================= DETALLS ARTISTA =================

    public class ScrapArtistDetails
    {
        public string name { get; set; }
        public string genre { get; set; }
        public string location { get; set; }
        public string bio { get; set; }
        public SocialLinks socialLinks { get; set; }
        public string shazamUrl { get; set; }
    }

    // ================= LINKS SOCIALS =================

    public class SocialLinks
    {
        public string appleMusic { get; set; }
        public string spotify { get; set; }
        public string youtube { get; set; }
        public string instagram { get; set; }
        public string tiktok { get; set; }
        public string twitter { get; set; }
        public string facebook { get; set; }
        public string website { get; set; }
        public string shazamUrl { get; set; }
    }
    
    /// <summary>
    /// JsonProperty maps the hyphenated view keys onto these C# names; each view is a page of items
    /// plus a next URL.
    /// </summary>
    public class Views
    {
        [JsonProperty("top-songs")] public ViewData<Types.ArtistResponse.InnerSong.Root> topSongs { get; set; }

        [JsonProperty("full-albums")] public ViewData<AlbumItem> fullAlbums { get; set; }

        [JsonProperty("latest-release")] public ViewData<AlbumItem> latestRelease { get; set; }

        [JsonProperty("featured-albums")] public ViewData<AlbumItem> featuredAlbums { get; set; }

        [JsonProperty("similar-artists")] public ViewData<InnerArtist.Root> similarArtists { get; set; }
    }

    // ================= SCRAPED DATA =================

    public class ScrapedData
    {
        public List<ScrapMusic> topSongs { get; set; }
        public List<ScrapRelease> releases { get; set; }
        public List<ScrapArtist> relatedArtists { get; set; }
    }


    /// <summary>
    /// error and error_code are public fields rather than properties; Newtonsoft still fills them,
    /// because public fields are serialized by default.
    /// </summary>
    public class Root
    {
        public string? error;
        public string? error_code;
        public string id { get; set; }
        public string type { get; set; }
        public string href { get; set; }
        public Attributes attributes { get; set; }
        public Views views { get; set; }
        public SocialLinks socialLinks { get; set; }
        public ScrapedData scrapedData { get; set; }

        /// <summary>
        /// Builds the Artist in a fixed order: links, attributes, colors, image, the list sections,
        /// paging URLs, and finally the error state. Links always exist, with each missing entry
        /// set to "".
        /// </summary>
        public Artist GetData()
        {
            var artist = new Artist
            {
                Id = id,
                Url = href,
                Links = new ArtistLinks()
                {
                    appleMusic = socialLinks?.appleMusic ?? "",
                    spotify = socialLinks?.spotify ?? "",
                    youtube = socialLinks?.youtube ?? "",
                    instagram = socialLinks?.instagram ?? "",
                    tiktok = socialLinks?.tiktok ?? "",
                    twitter = socialLinks?.twitter ?? "",
                    facebook = socialLinks?.facebook ?? "",
                    website = socialLinks?.website ?? "",
                    shazamUrl = socialLinks?.shazamUrl ?? ""
                },
            };

            // Without attributes, Name, Biography, BornOrFormed, Origin and Genres keep the Artist
            // defaults.
            if (attributes is not null)
            {
                artist.Name = attributes.name;
                artist.Biography = attributes.artistBio;
                artist.BornOrFormed = attributes.bornOrFormed;
                artist.Origin = attributes.origin;
                artist.Genres = attributes.genreNames?.ToArray() ?? [];
            }
            // Colors is created even without artwork, in which case each GetColorFromHex call
            // receives null.
            artist.Colors = new ResolvedMusicColors()
            {
                textColor1 = JoeColorConverter.GetColorFromHex(attributes?.artwork?.textColor1),
                textColor2 = JoeColorConverter.GetColorFromHex(attributes?.artwork?.textColor2),
                textColor3 = JoeColorConverter.GetColorFromHex(attributes?.artwork?.textColor3),
                background = JoeColorConverter.GetColorFromHex(attributes?.artwork?.bgColor)
            };
            
            // Reading attributes.artwork.width after the ?. chain holds up because a non-null url
            // implies that artwork is non-null.
            artist.ImageUrl = attributes?.artwork?.url?.Replace("{w}", attributes.artwork.width.ToString()).Replace("{h}", attributes.artwork.height.ToString()) ?? "";
            
            var meTopSongs = views?.topSongs?.data;
            // Scraped songs are used only when the view list is null or empty, e.g. 0 view songs
            // and 5 scraped give the 5 scraped cards; if both are missing, the result is an empty
            // list.
            artist.Songs = meTopSongs?.Count > 0 ? meTopSongs.Select(s => s.GetCardData()).FilterNulls().ToList() : (scrapedData?.topSongs?.Select(s => s.GetCardData())
                .FilterNulls()
                .ToList() ?? []);

            // Both album sources are converted up front so the choice below can look at the API
            // count.
            var meAlbums = views?.fullAlbums?.data?.Select(a => a.GetCardData()).FilterNulls().ToList() ?? [];
            var scrapedAlbums = scrapedData?.releases?.Select(r => r.GetCardData()).FilterNulls().ToList() ?? [];

            // When the API gave albums, the scraped ones are appended after them with no
            // de-duplication, e.g. 3 API plus 2 scraped gives 5 cards with the API ones first;
            // otherwise only the scraped list is used.
            artist.AlbumCards = meAlbums.Count > 0
                ? meAlbums.Concat(scrapedAlbums).ToList() : scrapedAlbums;
            
            // Latest and featured releases have no scraped fallback and become empty lists when
            // their views are absent.
            artist.LatestRelease = views?.latestRelease?.data?.Select(a => a.GetCardData()).FilterNulls().ToList() ?? [];

            artist.FeaturedAlbums = views?.featuredAlbums?.data?.Select(a => a.GetCardData()).FilterNulls().ToList() ?? [];
            
            var similarArtists = views?.similarArtists?.data;
            // Because ?? binds tighter than ?:, the [] default applies only to the scraped branch,
            // which is used when the similar-artists view has no items.
            artist.Artists = similarArtists?.Count > 0 ? similarArtists.Select(a => a.GetCardData()).FilterNulls().ToList() : scrapedData?.relatedArtists?.Select(a => a.GetCardData()).FilterNulls().ToList() ?? [];
            
            // These stay null when a view or its next field is missing.
            artist.NextSongsUrl = views?.topSongs?.next;
            artist.NextAlbumsUrl = views?.fullAlbums?.next;
            artist.NextSimilarArtistsUrl = views?.similarArtists?.next;

            // Error state is applied last, from the raw error and error_code fields, whether or
            // not they are null.
            artist.SetError(error);
            artist.ErrorCode = MRA_API.ParseErrorCode(error_code);
            return artist;
        }
    }
}
