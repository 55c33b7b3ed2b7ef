using System.Windows.Media;
using ELRIBEX.Components.Animations;

namespace ELRIBEX.Components.Helpers;

/// <summary>
/// Conversions between the song model's System.Drawing colours and WPF colours and brushes.
/// </summary>
public static class MediaColorExtensions
{
    public static Color ToMediaColor(this System.Drawing.Color c) => Color.FromArgb(c.A, c.R, c.G, c.B);

    /// <summary>No colour gives Transparent.</summary>
    public static Color ToMediaColor(this System.Drawing.Color? c) => c?.ToMediaColor() ?? Colors.Transparent;

    public static SolidColorBrush ToBrush(this Color c) => new(c);

    /// <summary><see cref="ColorValueLerper.LerpDrawing"/> as an extension.</summary>
    public static System.Drawing.Color LerpDrawing(this System.Drawing.Color from, System.Drawing.Color to, float t) =>
        ColorValueLerper.LerpDrawing(from, to, t);
}
