// Stand-in for JadShazamAPI's MusicSearch: finds a song by id for History, in the lists and then online.
using JadShazamAPI.Components.New;

namespace JadShazamAPI
{
    public class MusicSearch
    {
        /// <summary>The online lookup by id (set by the recognition part); without it, only the lists are searched.</summary>
        public static Func<string, Task<NewMusic>> OnlineLookup { get; set; }

        /// <summary>The song with this id from the current history, or else online.</summary>
        public static Task<NewMusic> GetMusicAsync(string id) =>
            History.Instance != null ? History.Instance.SearchMusicAsync(id) : new MusicSearch().SearchAsync(id);

        /// <summary>Looks the id up online; null when nothing is found or no lookup is set.</summary>
        public virtual async Task<NewMusic> SearchAsync(string id)
        {
            if (string.IsNullOrWhiteSpace(id) || OnlineLookup == null)
                return null;
            try
            {
                return await OnlineLookup(id);
            }
            catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException)
            {
                GarmeTo.Debugg.WriteLine($"Search for {id} failed: {ex.Message}");
                return null;
            }
        }
    }
}
