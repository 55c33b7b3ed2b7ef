/*
 * Finds an Apple Music link for a track. CanUse accepts a track only when both its title and
 * artist text have non-blank content. GetLinks passes the track's ISRC, title, artists,
 * whole-second duration and album name to an AppleMatcher. It returns a Links object whose only
 * set field is AppleMusic, taken from the best match's track view URL; when there is no match it
 * returns an empty Links.
 */
using JadShazamAPI.Components.New;
using JadShazamAPI.Components.Other;

namespace ELRIBEX.Components.PlatformMatchers
{
    public class AppleLinkGetter : IPlatformGetter
    {
        /// <summary>
        /// One matcher per getter, created in the constructor and reused by every GetLinks call.
        /// </summary>
        private readonly AppleMatcher _matcher;

        public Link LinkType => Link.Apple;

        public AppleLinkGetter()
        {
            _matcher = new AppleMatcher();
        }

        public bool CanUse(NewMusic music) =>
               !string.IsNullOrWhiteSpace(music.Title) &&
               !string.IsNullOrWhiteSpace(music.ArtistText);

        public async Task<Links> GetLinks(NewMusic music)
        {
            // The duration is cut to whole seconds, so 215.9 s is sent as 215; a track with no
            // duration sends 0.
            var match = await _matcher.FindBestMatchAsync(
                music.ISRC,
                music.Title,
                music.Artists,
                music.Duration.HasValue ? (int)music.Duration.Value.TotalSeconds : 0,
                music.Album?.Name,
                cancellationToken: CancellationToken.None);

            if (match is null)
                return new Links();

            // A match without a track view URL still yields a Links object, with AppleMusic set to
            // an empty string.
            return new Links
            {
                AppleMusic = match.TrackViewUrl ?? string.Empty
            };
        }
        
        /// <summary>
        /// Runs a sample Apple match lookup for a fixed track.
        /// </summary>
        public static async Task Test()
        {
            AppleMatcher matcher = new AppleMatcher();
            // The sample uses no ISRC, duration or album, and the result is thrown away.
            var (title, artists, isrc) = ("Apologize", new ArtistIdentifier() { new Identifier() { Name = "Timbaland" } }, (string?)null);
            await matcher.FindBestMatchAsync(isrc, title, artists, 0, null, default);
        }
    }
}
