using GarmeTo;
using JadShazamAPI.Components.New;
using ELRIBEX.Components.PlatformMatchers;

namespace ELRIBEX.Components
{
    public static partial class PlatformApi
    {
        /// <summary>The link sources of IPlatformGetter: the Apple search and LyricFind.</summary>
        public static IReadOnlyList<IPlatformGetter> Getters => getters.Value;
        private static readonly Lazy<IPlatformGetter[]> getters = new(() => [new AppleLinkGetter(), new LyricFindLinkGetter()]);

        /// <summary>
        /// Asks every source that can search for the song and adds what they find to its Links
        /// (a later source replaces the same platform). Returns the links found.
        /// </summary>
        public static async Task<Links> GetLinks(NewMusic music)
        {
            var found = new Links();
            foreach (var getter in Getters.Where(g => g.CanUse(music)))
            {
                try
                {
                    found.Merge(await getter.GetLinks(music));
                }
                catch (Exception ex)
                {
                    Debugg.WriteLine($"[PlatformApi] {getter.LinkType}: {ex.Message}");
                }
            }
            music.Links.Merge(found);
            return found;
        }
    }
}
