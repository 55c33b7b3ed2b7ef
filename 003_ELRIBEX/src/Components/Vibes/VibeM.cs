using ELRIBEX.Components.Data;

using ELRIBEX.Components.Editing;
using JadShazamAPI.Components.New;
using ELRIBEX.Components.UI;
namespace ELRIBEX.Components.Vibes;
/// <summary>
/// A song copied into a vibe entry; Depth comes from the caller, and Last marks the end of a batch
/// rather than a song.
/// </summary>
public class VibeM : NewMusic
{
    public static VibeM Create(NewMusic m, int depth)
    {
        var vm = new VibeM();
        vm.CopyFrom(m);
        vm.Depth = depth;
        return vm;
    }

    public int Depth = 0;
    public bool Last = false;

}
