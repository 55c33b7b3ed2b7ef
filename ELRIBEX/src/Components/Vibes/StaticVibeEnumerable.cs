/*
 * Buffers tracks from a fixed sequence and yields them in batches of Take, each batch followed by
 * an empty VibeM whose Last flag marks its end. A track with missing values gets one fill attempt
 * first; if the fill fails, the track is still emitted with what it already has.
 */
using System.Collections.Generic;
using static JadShazamAPI.Components.New.NewMusicExtensions;
namespace ELRIBEX.Components.Vibes;
public class StaticVibeEnumerable : VibeEnumerableBase
{
    private readonly IEnumerable<JadShazamAPI.Components.New.NewMusic> Musics;
    public StaticVibeEnumerable(IEnumerable<JadShazamAPI.Components.New.NewMusic> musics)
    {
        Musics = musics;
    }
    protected override async IAsyncEnumerable<VibeM> GetAsyncEnumerator()
    {
        // Holds the current batch. It is cleared after each flush, so no track is yielded twice.
        var s = new List<VibeM>();
        foreach (var track in Musics)
        {
            if (track.HasMissingValues())
            {
                try
                {
                    await track.FillInformationAsync();
                }
                catch (Exception)
                {

                }
            }
            var m = VibeM.Create(track, 0);
            s.Add(m);
            // With Take 3 and 7 tracks the output is 3 tracks, marker, 3 tracks, marker, 1 track,
            // marker. With exactly 6 tracks, the final flush yields only a marker.
            if (s.Count < Take)
                continue;
            foreach (var sim in s)
            {
                yield return sim;
            }
            yield return new VibeM() { Last = true };

            s.Clear();
        }
        foreach (var sim in s)
        {
            yield return sim;
        }

        yield return new VibeM() { Last = true };
    }
}
