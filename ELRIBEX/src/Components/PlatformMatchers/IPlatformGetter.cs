using JadShazamAPI.Components.New;

namespace ELRIBEX.Components.PlatformMatchers
{
    /// <summary>A source of a song's platform links (Apple search, LyricFind...).</summary>
    public interface IPlatformGetter
    {
        Link LinkType { get; }

        /// <summary>Whether the song carries what this source needs to search.</summary>
        bool CanUse(NewMusic music);

        /// <summary>The links found; an empty Links when nothing matched.</summary>
        Task<Links> GetLinks(NewMusic music);
    }
}
