/*
 * Describes how an overlay is shown: whether the root is disabled, blur, dimming, a cancel button
 * and click-through. The defaults match Modal.
 */
namespace ELRIBEX.Views.Overlay;

public sealed class OverlayStyle
{
    /// <summary>
    /// These are init-only, so a style cannot be changed after it is created.
    /// </summary>
    public bool DisableRoot { get; init; } = true;
    public bool BlurBackground { get; init; } = true;
    public double BlurRadius { get; init; } = 10;
    public double DimOpacity { get; init; } = 0.90;

    public bool ShowCancelButton { get; init; } = true;

    public bool IsClickThrough { get; init; }

    /// <summary>
    /// Each access builds a new instance.
    /// </summary>
    public static OverlayStyle Modal => new()
    {
        DisableRoot = true,
        BlurBackground = true,
        BlurRadius = 10,
        DimOpacity = 0.90,
        ShowCancelButton = true
    };

    /// <summary>
    /// The root stays enabled, with a faint 0.15 dim and no blur or cancel button.
    /// </summary>
    public static OverlayStyle Light => new()
    {
        DisableRoot = false,
        BlurBackground = false,
        BlurRadius = 0,
        DimOpacity = 0.15,
        ShowCancelButton = false,
        IsClickThrough = false
    };

    /// <summary>
    /// There is no dim and no blur, and IsClickThrough is true.
    /// </summary>
    public static OverlayStyle Notification => new()
    {
        DisableRoot = false,
        BlurBackground = false,
        BlurRadius = 0,
        DimOpacity = 0.00,
        ShowCancelButton = false,
        IsClickThrough = true
    };
}
