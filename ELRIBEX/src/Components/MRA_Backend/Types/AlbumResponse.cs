/*
 * Turns a deserialized album payload into a flat Album object and a smaller AlbumCard summary. The
 * nested AlbumResponse classes follow the payload's shape, and Root holds the top-level id,
 * attributes, tracks and error fields. Root.GetData copies each attribute over, putting empty
 * defaults in place of missing values. It also converts the artwork's hex colors and fills the
 * artwork size into the image URL template. GetCardData calls GetData and keeps only the fields a
 * card needs, parsing the release date string into a DateTime.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JadShazamAPI.Components.Classes;

namespace ELRIBEX.Components.MRA_Backend.Types
{
    /// <summary>
    /// The lowercase member names inside these nested classes match the keys of the payload they
    /// are read from.
    /// </summary>
    public class AlbumResponse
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
            public string artistName { get; set; }
            public Artwork artwork { get; set; }
            public List<string> audioTraits { get; set; }
            public string copyright { get; set; }
            public List<string> genreNames { get; set; }
            public bool isCompilation { get; set; }
            public bool isComplete { get; set; }

            public bool isMasteredForItunes { get; set; }

            public bool isPrerelease { get; set; }
            public bool isSingle { get; set; }
            public string name { get; set; }
            public PlayParams playParams { get; set; }
            public string recordLabel { get; set; }
            public string releaseDate { get; set; }
            public int trackCount { get; set; }
            public string upc { get; set; }
            public string url { get; set; }
        }

        public class PlayParams
        {
            public string id { get; set; }
            public string kind { get; set; }
        }

        public class Track
        {
            public string trackId { get; set; }
        }

        public class Root
        {
            public string id { get; set; }
            public string type { get; set; }
            public string href { get; set; }
            public Attributes attributes { get; set; }
            public List<Track> tracks { get; set; }
            /// <summary>
            /// These two are public fields rather than properties, unlike the other members of
            /// Root.
            /// </summary>
            public string error;
            public string error_code;

            public Album GetData()
            {
                Album a = new Album();

                // A missing attributes block returns early with only the error set, unless the
                // code is ALBUM_NOT_FOUND. In that case, mapping goes on and every field takes its
                // fallback value.
                if (attributes == null && error_code != "ALBUM_NOT_FOUND")
                {
                    a.SetError(error);
                    return a;
                }

                a.Id = id;
                a.UPC = attributes?.upc ?? "";
                // When attributes is missing, the link falls back to the top-level href.
                a.Url = attributes?.url ?? href;
                a.Name = attributes?.name ?? "";
                a.ArtistName = attributes?.artistName ?? "";
                a.Copyright = attributes?.copyright ?? "";
                a.Genres = attributes?.genreNames?.ToArray() ?? new string[] { };
                a.RecordLabel = attributes?.recordLabel ?? "";
                a.TrackCount = attributes?.trackCount ?? 0;
                a.ReleaseDate = attributes?.releaseDate ?? "";
                a.IsCompilation = attributes?.isCompilation ?? false;
                a.IsSingle = attributes?.isSingle ?? false;
                a.AudioTraits = attributes?.audioTraits?.ToArray() ?? new string[] { };
                // A missing tracks list gives an empty array rather than null.
                a.TrackIds = tracks?.Select(t => t.trackId).ToArray() ?? new string[] { };

                if (attributes?.artwork != null)
                {
                    a.Colors = new ResolvedMusicColors(false)
                    {
                        textColor1 = JoeColorConverter.GetColorFromHex(attributes.artwork.textColor1),
                        textColor2 = JoeColorConverter.GetColorFromHex(attributes.artwork.textColor2),
                        textColor3 = JoeColorConverter.GetColorFromHex(attributes.artwork.textColor3),
                        background = JoeColorConverter.GetColorFromHex(attributes.artwork.bgColor)
                    };

                    // The URL is a template. For example, ".../{w}x{h}bb.jpg" with width 600 and
                    // height 600 becomes ".../600x600bb.jpg".
                    a.ImageUrl = attributes.artwork.url
                        .Replace("{w}", attributes.artwork.width.ToString())
                        .Replace("{h}", attributes.artwork.height.ToString());
                }

                // This makes Colors non-null even when no artwork was supplied, so readers need no
                // null check.
                a.Colors ??= new ResolvedMusicColors(false);

                // The payload's error is copied onto the album on this path as well, whether or
                // not any data was filled.
                a.SetError(error);

                return a;
            }

            internal AlbumCard GetCardData()
            {
                Album a = this.GetData();

                if (a == null) return null;

                return new AlbumCard()
                {
                    Id = a.Id,
                    Name = a.Name,
                    ArtistName = a.ArtistName,
                    ImageUrl = a.ImageUrl,
                    ReleaseDate = DateTime.TryParse(a.ReleaseDate, out DateTime d) ? d : DateTime.MinValue,
                    TrackCount = a.TrackCount,
                    PrimaryGenreName = a.GenreStr
                };
            }
        }
    }

    public class Album : Errorable
    {
        public string Id { get; set; }
        public string UPC { get; set; }
        public string Url { get; set; }
        public string Name { get; set; }
        public string RecordLabel { get; set; }
        public int TrackCount { get; set; }
        public string ArtistName { get; set; }
        public string Copyright { get; set; }
        public string ReleaseDate { get; set; }
        public bool IsCompilation { get; set; }
        public bool IsSingle { get; set; }
        public string[] AudioTraits { get; set; }
        public string[] Genres { get; set; }
        /// <summary>
        /// Joins the genres with commas, so ["Pop", "Rock"] becomes "Pop, Rock". A null array gives
        /// "".
        /// </summary>
        public string GenreStr => Genres == null ? "" : string.Join(", ", Genres);

        public ResolvedMusicColors Colors { get; set; }
        public string ImageUrl { get; set; }
        public string[] TrackIds { get; set; }

        /// <summary>
        /// An album counts as valid only when it has an Id. Albums built by GetErrorData, or by the
        /// early return in GetData, have no Id and so are invalid.
        /// </summary>
        public override bool IsValid()
        {
            return !string.IsNullOrEmpty(Id);
        }

        /// <summary>
        /// Builds an album that carries only an error message and no data.
        /// </summary>
        public static Album GetErrorData(string error)
        {
            Album a = new Album();
            a.SetError(error);
            return a;
        }
    }

    public class AlbumCard
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string ArtistName { get; set; }
        public string ImageUrl { get; set; }
        public DateTime ReleaseDate { get; set; }
        /// <summary>
        /// A year of 1 or less catches the DateTime.MinValue fallback, so an unparsed date shows as
        /// empty instead of "1".
        /// </summary>
        public string ReleaseYear => ReleaseDate.Year <= 1 ? "" : ReleaseDate.Year.ToString();
        public int TrackCount { get; set; }
        public string PrimaryGenreName { get; set; }
        /// <summary>
        /// GetCardData does not set these three properties, so its cards keep these defaults.
        /// </summary>
        public string ReleaseType { get; set; } = "Album";
        public string RecordLabel { get; set; } = "";
        public string Copyright { get; set; } = "";
    }
}
