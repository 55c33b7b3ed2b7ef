/*
 * IOverlay<TResult> adds a typed GetResult to the base IOverlay contract.
 */
namespace ELRIBEX.Views.Overlay
{
    public interface IOverlayStyle
    {
        OverlayStyle Style { get; }
    }

    public interface IOverlay<TResult> : IOverlay
    {
        TResult GetResult();
    }
}
