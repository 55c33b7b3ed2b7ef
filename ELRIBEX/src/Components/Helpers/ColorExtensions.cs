using System;
using System.Windows.Media;

namespace ELRIBEX.Components.Helpers;

/// <summary>
/// WCAG relative luminance and contrast ratio for both System.Drawing and WPF colours; alpha is
/// ignored.
/// </summary>
public static class ColorExtensions
{
    /// <summary>
    /// Returns the relative luminance of a <see cref="System.Drawing.Color"/> per WCAG 2.0.
    /// </summary>
    public static double GetLuminance(this System.Drawing.Color color)
    {
        double r = color.R / 255.0;
        double g = color.G / 255.0;
        double b = color.B / 255.0;

        // Converts sRGB to linear light; 0.03928 is the WCAG threshold between the linear and
        // power segments.
        r = r <= 0.03928 ? r / 12.92 : Math.Pow((r + 0.055) / 1.055, 2.4);
        g = g <= 0.03928 ? g / 12.92 : Math.Pow((g + 0.055) / 1.055, 2.4);
        b = b <= 0.03928 ? b / 12.92 : Math.Pow((b + 0.055) / 1.055, 2.4);

        // Black gives 0 and white gives 1.
        return 0.2126 * r + 0.7152 * g + 0.0722 * b;
    }

    /// <summary>
    /// Returns the contrast ratio between two <see cref="System.Drawing.Color"/> values
    /// per WCAG 2.0 (formula: (L1 + 0.05) / (L2 + 0.05) where L1 is the lighter colour).
    /// </summary>
    public static double GetContrastRatio(this System.Drawing.Color color1, System.Drawing.Color color2)
    {
        var l1 = GetLuminance(color1);
        var l2 = GetLuminance(color2);
        // Returns the larger of the two ratios, so argument order does not matter; black against
        // white gives 1.05 / 0.05 = 21, and equal colours give 1.
        return (l1 + 0.05) / (l2 + 0.05) > (l2 + 0.05) / (l1 + 0.05)
            ? (l1 + 0.05) / (l2 + 0.05)
            : (l2 + 0.05) / (l1 + 0.05);
    }

    /// <summary>
    /// Returns the relative luminance of a System.Windows.Media.Color per WCAG 2.0.
    /// </summary>
    public static double GetLuminance(this System.Windows.Media.Color color)
    {
        double r = color.R / 255.0;
        double g = color.G / 255.0;
        double b = color.B / 255.0;

        r = r <= 0.03928 ? r / 12.92 : Math.Pow((r + 0.055) / 1.055, 2.4);
        g = g <= 0.03928 ? g / 12.92 : Math.Pow((g + 0.055) / 1.055, 2.4);
        b = b <= 0.03928 ? b / 12.92 : Math.Pow((b + 0.055) / 1.055, 2.4);

        return 0.2126 * r + 0.7152 * g + 0.0722 * b;
    }

    /// <summary>
    /// Returns the contrast ratio between two System.Windows.Media.Color values per WCAG 2.0.
    /// </summary>
    public static double GetContrastRatio(this System.Windows.Media.Color color1, System.Windows.Media.Color color2)
    {
        var l1 = GetLuminance(color1);
        var l2 = GetLuminance(color2);
        return (l1 + 0.05) / (l2 + 0.05) > (l2 + 0.05) / (l1 + 0.05)
            ? (l1 + 0.05) / (l2 + 0.05)
            : (l2 + 0.05) / (l1 + 0.05);
    }
}
