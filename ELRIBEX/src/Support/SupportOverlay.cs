/*
 * Wraps a SupportOverlayView in a Grid with a margin and alignment, and exposes it as overlay
 * content with a style and a cancellable flag. Both view buttons end in RequestClose, which raises
 * OnOverlayProcessFinished. The primary button first runs the caller's callback.
 */
using ELRIBEX.Views.Overlay;
using System;
using System.Windows;
using System.Windows.Controls;
using ELRIBEX.Views;

namespace ELRIBEX.Support;

public class SupportOverlay : IOverlay, IOverlayStyle
{
    public UIElement Content { get; }

    public bool IsCancellable { get; }

    public event Action? OnOverlayProcessFinished;

    OverlayStyle IOverlayStyle.Style => _style;
    private readonly OverlayStyle _style;

    public SupportOverlay(
        string title,
        string description,
        string primaryButton,
        string? secondaryButton = null,
        Action? onPrimary = null,
        bool isCancellable = true,
        string iconText = "❤",
        OverlayStyle? style = null,
        HorizontalAlignment horizontalAlignment = HorizontalAlignment.Center,
        VerticalAlignment verticalAlignment = VerticalAlignment.Center,
        Thickness? margin = null)
    {
        IsCancellable = isCancellable;
        // A null style falls back to OverlayStyle.Modal.
        _style = style ?? OverlayStyle.Modal;

        var view = new SupportOverlayView(
            title,
            description,
            primaryButton,
            secondaryButton,
            onPrimary:() =>
            {
                // The caller's action runs before RequestClose, so it finishes before finish
                // listeners hear of it. A null onPrimary only closes.
                onPrimary?.Invoke();
                RequestClose();
            },
            onSecondaryOrClose: RequestClose,
            iconText: iconText
        );

        // A null margin becomes 24 on every side.
        var container = new Grid
        {
            Margin = margin ?? new Thickness(24),
            HorizontalAlignment = horizontalAlignment,
            VerticalAlignment = verticalAlignment,
            Children = { view }
        };

        Content = container;
    }

    public void RequestClose()
    {
        // With no subscribers this does nothing, since the overlay never removes itself.
        OnOverlayProcessFinished?.Invoke();
    }
}
