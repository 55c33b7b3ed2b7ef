using GarmeTo;
using JadShazamAPI.Components.New;
using ELRIBEX.Components.PlatformMatchers;
using ELRIBEX.Components.PlatformMatchers.ELRIBEX;
using YoutubeExplode;

namespace ELRIBEX.Components
{
    /// <summary>
    /// Finds a song's link on one platform through the matchers (SoundCloud, Spotify) or the
    /// YouTube search, and keeps what it finds in the song's Links.
    /// </summary>
    public static partial class PlatformApi
    {
        public enum Platform
        {
            Youtube,
            Spotify,
            SoundCloud,
        }

        private static readonly Lazy<SpotifyMatcher> spotify = new(() => new SpotifyMatcher());

        /// <summary>
        /// A link already stored on the song is returned unless refresh is set. Null when nothing
        /// matched or the platform could not be reached.
        /// </summary>
        public static async Task<string?> GetSpecificPlatformLink(NewMusic music, Platform platform, bool refresh)
        {
            if (music == null || string.IsNullOrWhiteSpace(music.Title))
                return null;

            Link key = platform switch
            {
                Platform.Youtube => Link.Youtube,
                Platform.Spotify => Link.OpenSpotify,
                _ => Link.SoundCloud,
            };
            if (!refresh && music.Links.TryGet(key, out var known))
                return known;

            int seconds = music.Duration.HasValue ? (int)music.Duration.Value.TotalSeconds : 0;
            string? link = null;
            try
            {
                switch (platform)
                {
                    case Platform.SoundCloud:
                        var track = await SoundCloudMatcher.Instance.FindBestMatchAsync(music.ISRC, music.Title, music.Artists, seconds, music.Album?.Name);
                        link = track?.PermalinkUrl?.ToString();
                        break;
                    case Platform.Spotify:
                        var spotifyTrack = await spotify.Value.FindBestMatchAsync(music.ISRC, music.Title, music.Artists, seconds * 1000L, music.Album?.Name);
                        link = spotifyTrack?.Id is { Length: > 0 } id ? "https://open.spotify.com/track/" + id : null;
                        break;
                    case Platform.Youtube:
                        link = await FindYoutubeVideo(music, seconds);
                        break;
                }
            }
            catch (Exception ex)
            {
                Debugg.WriteLine($"[PlatformApi] {platform} lookup failed: {ex.Message}");
            }

            if (!string.IsNullOrWhiteSpace(link))
                music.Links.Set(key, link);
            return string.IsNullOrWhiteSpace(link) ? null : link;
        }

        /// <summary>First of the top search results whose title fits and that is no other version.</summary>
        private static async Task<string?> FindYoutubeVideo(NewMusic music, int seconds)
        {
            var youtube = new YoutubeClient(DorrolixHttp.NewHttpClient());
            int n = 0;
            await foreach (var video in youtube.Search.GetVideosAsync($"{music.ArtistText} {music.Title}"))
            {
                if (++n > 10) break;
                bool durationFits = seconds <= 0 || video.Duration is null || MatcherUtils.DurationScore((int)video.Duration.Value.TotalSeconds, seconds) >= 0.6;
                if (MatcherUtils.TitleSimilarity(music.Title, video.Title) >= 0.6 && !MatcherUtils.IsAltVariant(video.Title, music.Title) && durationFits)
                    return video.Url;
            }
            return null;
        }
    }
}
