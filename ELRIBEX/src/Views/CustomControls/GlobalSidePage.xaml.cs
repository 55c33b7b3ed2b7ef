/*
 * Five tooltip placements; Right is zero, the default when unset.
 */
namespace ELRIBEX.Views.CustomControls
{
    public enum TooltipPlacement
    {
        Right,
        Left,
        Top,
        Bottom,
        Center
    }
}
