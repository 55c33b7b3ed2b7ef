// Stand-in for JadShazamAPI's HistorySaver: where recognised songs go into the history, unless saving is switched off.
namespace JadShazamAPI.Components.New.Saves
{
    public class HistorySaver
    {
        public static HistorySaver Instance { get; } = new();

        /// <summary>Off while continuous recognition runs, so its songs do not fill the history.</summary>
        public bool AllowSaving { get; set; } = true;

        /// <summary>Puts a recognised song first in the history (stamping when it was found); true when saved.</summary>
        public bool Add(NewMusic music)
        {
            if (!AllowSaving || music == null || History.Instance == null)
                return false;
            if (music.FoundDate == default)
                music.FoundDate = DateTime.Now;
            if (History.Instance.LikedHistory.Contains(music))
                music.IsLiked = true;
            History.Instance.MusicHistory.Add(music);
            return true;
        }
    }
}
