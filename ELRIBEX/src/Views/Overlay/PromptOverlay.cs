namespace ELRIBEX.Views.Overlay;

/// <summary>
/// Yes/no prompt. GetResult is true after the primary button, and false after the secondary one or
/// when closed without a click.
/// </summary>
public sealed class PromptOverlay : IOverlay<bool>, IOverlayStyle
{
    private bool _result;

    public System.Windows.UIElement Content { get; }
    public bool IsCancellable { get; }
    public event System.Action? OnOverlayProcessFinished;

    public OverlayStyle Style { get; }

    public PromptOverlay(string title, string body, string primaryText = "OK", string? secondaryText = null)
    {
        // popup MUST be modal: disable root + dim + blur
        this.Style = OverlayStyle.Modal;

        // if you have a secondary button, you usually want cancel support too
        IsCancellable = !string.IsNullOrWhiteSpace(secondaryText);

        Content = new MessagePromptOverlay(
            title,
            body,
            primaryText,
            onPrimary: () => { _result = true; RequestClose(); },
            secondaryText: secondaryText,
            onSecondary: () => { _result = false; RequestClose(); }
        );
    }

    public bool GetResult() => _result;
    public void RequestClose() => OnOverlayProcessFinished?.Invoke();
}
