using ELRIBEX.Components.MRA_Backend;

namespace ELRIBEX.Components.MRA_Backend.Lyrics
{
    /// <summary>Finds the lyric line sung at a point of the song.</summary>
    public static class LyricsSync
    {
        /// <summary>
        /// The index of the last timed line whose offset is at or before <paramref name="timeMs"/>,
        /// or -1 before the first timed line. Untimed lines (offset below 0) are never current.
        /// </summary>
        public static int CurrentLineIndex(IReadOnlyList<LyricsData.LyricsLine?> lines, int timeMs)
        {
            int current = -1;
            for (int i = 0; i < lines.Count; i++)
            {
                var line = lines[i];
                if (line == null || line.Offset < 0)
                    continue;
                if (line.Offset > timeMs)
                    break;
                current = i;
            }
            return current;
        }
    }
}
