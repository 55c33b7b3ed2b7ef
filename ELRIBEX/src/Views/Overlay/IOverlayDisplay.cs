namespace ELRIBEX.Views.Overlay;

/// <summary>
/// Allow to show an overlay
/// </summary>
public interface IOverlayDisplay
{
    /// <summary>
    /// Show the given overlay.
    /// </summary>
    IOverlay ShowOverlay(IOverlay overlay);

    /// <summary>
    /// Relies on ShowOverlay returning an object that implements IOverlay&lt;TResult&gt;. Any other
    /// object throws InvalidCastException.
    /// </summary>
    public IOverlay<TResult> ShowOverlay<TResult>(IOverlay<TResult> overlay) => (IOverlay<TResult>)ShowOverlay((IOverlay)overlay);


    /// <summary>
    /// Show an overlay and wait for it to close
    /// </summary>
    public async Task ShowOverlayAsync(IOverlay overlay)
    {
        ShowOverlay(overlay);
        await overlay.WaitForClose();
    }
    /// <summary>
    /// Show an overlay and wait for it to close
    /// </summary>
    public async Task<TTResult> ShowOverlayAsync<TTResult>(IOverlay<TTResult> overlay)
    {
        // Shows the overlay first, then completes with its result once it closes.
        ShowOverlay(overlay);
        return await overlay.WaitForClose();
    }
}
