/*
 * Copies a NewMusic into a subclass that also carries a Depth value and a Last flag marking the
 * end of a batch.
 */
using JadShazamAPI.Components.New;
namespace ELRIBEX.Components.Vibes;
public class VibeM : NewMusic
{
    public static VibeM Create(NewMusic m, int depth = 0)
    {
        var vm = new VibeM();
        vm.CopyFrom(m);
        vm.Depth = depth;
        return vm;
    }

    public int Depth = 0;
    public bool Last = false;

}
