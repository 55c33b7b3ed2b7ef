/*
 * FadeAnimation calls OnOpacityChanged on an implementing element whenever the fade's clock time
 * changes.
 */
namespace ELRIBEX.Components.Animations
{
    public interface IOnFadeChanged
    {
        void OnOpacityChanged(double opacity);
    }
}
