/*
 * Wraps MessagePromptOverlay as an untyped overlay. The primary button sets Result to true and the
 * secondary button sets it to false, and both then close the overlay. Callers read Result after
 * the close.
 */
namespace ELRIBEX.Views.Overlay;

public sealed class MessagePromptOverlayHost : IOverlay, IOverlayStyle
{
    private bool _result;

    public System.Windows.UIElement Content { get; }
    public bool IsCancellable { get; }
    public event System.Action? OnOverlayProcessFinished;

    public OverlayStyle Style { get; }

    public bool Result => _result;

    public MessagePromptOverlayHost(
        string title,
        string body,
        string primaryText = "OK",
        string? secondaryText = null,
        OverlayStyle? style = null)
    {
        Style = style ?? OverlayStyle.Modal;
        // The overlay is cancellable only when a second button exists.
        IsCancellable = !string.IsNullOrWhiteSpace(secondaryText);

        // The lambdas capture this instance, so a button click writes _result before it raises the
        // close event.
        Content = new MessagePromptOverlay(
            title,
            body,
            primaryText,
            onPrimary: () => { _result = true; RequestClose(); },
            secondaryText: secondaryText,
            onSecondary: () => { _result = false; RequestClose(); }
        );
    }

    public void RequestClose() => OnOverlayProcessFinished?.Invoke();
}
