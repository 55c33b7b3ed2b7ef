/*
 * Page transition kinds; None is zero, so an unset value equals None.
 */
namespace ELRIBEX.Components.Enums
{
    public enum PageAnimationType
    {
        None,
        Fade,
        Slide,
        FadeAndSlide,
        Scale
    }
}
