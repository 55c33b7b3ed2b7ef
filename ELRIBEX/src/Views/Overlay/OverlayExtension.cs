/*
 * Turns an overlay's close event into an awaitable task. The handler is attached when the call
 * starts and removed once the task completes.
 */
using System.Windows;

namespace ELRIBEX.Views.Overlay;

public static class OverlayExtension
{
    public static async Task WaitForClose(this IOverlay overlay)
    {

        var source = new TaskCompletionSource();

        void Reach()
        {
            // TrySetResult ignores further close events instead of throwing when RequestClose is
            // raised more than once.
            source.TrySetResult();
        }

        // Only a close raised after this subscription completes the task; a close raised earlier
        // is not seen.
        overlay.OnOverlayProcessFinished += Reach;
        await source.Task;
        overlay.OnOverlayProcessFinished -= Reach;
    }
    public static async Task<TResult> WaitForClose<TResult>(this IOverlay<TResult> overlay)
    {

        var source = new TaskCompletionSource();

        void Reach()
        {
            source.TrySetResult();
        }

        overlay.OnOverlayProcessFinished += Reach;
        await source.Task;
        overlay.OnOverlayProcessFinished -= Reach;
        // The result is read after the close, so it reflects whatever the overlay stored before it
        // raised the event.
        return overlay.GetResult();
    }
}
