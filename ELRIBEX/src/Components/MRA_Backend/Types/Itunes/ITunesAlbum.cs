using System.Globalization;

namespace ELRIBEX.Components.MRA_Backend.Types.Itunes
{
    /// <summary>
    /// One result of the iTunes lookup API (https://itunes.apple.com/lookup?id=...); albums have
    /// wrapperType "collection".
    /// </summary>
    public class ITunesAlbum
    {
        public string wrapperType { get; set; }
        public string collectionType { get; set; }
        public long collectionId { get; set; }
        public string collectionName { get; set; }
        public string artistName { get; set; }
        public string artworkUrl100 { get; set; }
        public string releaseDate { get; set; }
        public int trackCount { get; set; }
        public string primaryGenreName { get; set; }
        public string copyright { get; set; }

        /// <summary>
        /// The album as a card. The artwork is asked for at 600px instead of 100px; an unreadable
        /// date gives DateTime.MinValue (no year shown).
        /// </summary>
        public AlbumCard GetData() => new()
        {
            Id = collectionId.ToString(CultureInfo.InvariantCulture),
            Name = collectionName ?? "",
            ArtistName = artistName ?? "",
            ImageUrl = artworkUrl100?.Replace("100x100", "600x600") ?? "",
            ReleaseDate = DateTime.TryParse(releaseDate, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out var date) ? date : DateTime.MinValue,
            TrackCount = trackCount,
            PrimaryGenreName = primaryGenreName ?? "",
            ReleaseType = collectionType ?? "Album",
            Copyright = copyright ?? "",
        };
    }
}
