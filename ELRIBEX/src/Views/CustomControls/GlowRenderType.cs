/*
 * Two glow shapes; Linear is zero and so the default.
 */
namespace ELRIBEX.Views.CustomControls
{
    public enum GlowRenderType
    {
        Linear,
        Circular
    }
}
