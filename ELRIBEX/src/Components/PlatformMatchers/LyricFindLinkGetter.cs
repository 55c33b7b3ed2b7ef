/*
 * Supplies Spotify, Deezer and Apple Music links for a track by asking LyricFindMatcher for its
 * best match and building URLs from the platform ids on that match. An empty Links is returned
 * when nothing matches or any step throws.
 */
using JadShazamAPI.Components.New;
using JadShazamAPI.Components.Other;

namespace ELRIBEX.Components.PlatformMatchers;

public class LyricFindLinkGetter : IPlatformGetter
{
    public Link LinkType => Link.LyricFind;

    private readonly LyricFindMatcher _matcher;

    public LyricFindLinkGetter()
    {
        _matcher = new LyricFindMatcher();
    }

    /// <summary>
    /// Both values are required because they form the search queries.
    /// </summary>
    public bool CanUse(NewMusic music)
        => !string.IsNullOrWhiteSpace(music.Title) && !string.IsNullOrWhiteSpace(music.ArtistText);

    public async Task<Links> GetLinks(NewMusic music)
    {
        try
        {
            // A missing duration is passed as 0 seconds.
            LyricFindTrack? match = await _matcher.FindBestMatchAsync(
                music.ISRC,
                music.Title,
                music.Artists,
                music.Duration?.TotalSeconds is double totalSeconds ? (int)totalSeconds : 0,
                music.Album.Name);

            if (match == null) return new Links();

            // Each id present becomes a platform URL, and absent ids become empty strings.
            return new Links
            {
                Spotify = match.Spotify != null ? $"https://open.spotify.com/track/{match.Spotify}" : string.Empty,
                Deezer = match.Deezer != null ? $"https://www.deezer.com/track/{match.Deezer}" : string.Empty,
                AppleMusic = match.Apple != null ? $"https://music.apple.com/album/{match.Apple}" : string.Empty,
            };
        }
        catch (Exception)
        {
        }

        return new Links();
    }

    /// <summary>
    /// Runs one lookup through a fresh matcher with a fixed ISRC, title, single-artist list and a
    /// 249-second duration.
    /// </summary>
    public static async Task Test()
    {
        var matcher = new LyricFindMatcher();
        (string ISRC, string Title, ArtistIdentifier Artists) v = ("QZ5C81600007", "Self Control", [
            new Identifier() { Name = "Frank Ocean" }]);
        var res = await matcher.FindBestMatchAsync(v.ISRC, v.Title, v.Artists, 249);
    }
}
