/*
 * Small WPF helpers: one shifts a colour's brightness, and the others map booleans to visibility
 * values. A null nullable boolean is treated as false.
 */
using System.Drawing;
using System.Windows;

namespace ELRIBEX.Components.Scripts;

public static class MiscEx
{
    /// <summary>
    /// A negative factor scales the channels toward 0, while a positive one moves them toward 255.
    /// With R = 100, -0.5 gives 50 and +0.5 gives 177.5, truncated to 177. Factors outside -1..1
    /// give values past 0–255, which Color.FromArgb rejects.
    /// </summary>
    public static Color ChangeColorBrightness(this Color color, double correctionFactor)
    {
        double red = color.R;
        double green = color.G;
        double blue = color.B;

        if (correctionFactor < 0)
        {
            correctionFactor = 1 + correctionFactor;
            red *= correctionFactor;
            green *= correctionFactor;
            blue *= correctionFactor;
        }
        else
        {
            red = (255 - red) * correctionFactor + red;
            green = (255 - green) * correctionFactor + green;
            blue = (255 - blue) * correctionFactor + blue;
        }

        return Color.FromArgb(color.A, (int)red, (int)green, (int)blue);
    }

    public static Visibility VisibleIfTrue(this bool value, Visibility hiddenValue = Visibility.Hidden)
    {
        return value ? Visibility.Visible : hiddenValue;
    }

    public static Visibility VisibleIfFalse(this bool value, Visibility hiddenValue = Visibility.Hidden)
    {
        return value ? hiddenValue : Visibility.Visible;
    }

    public static Visibility VisibleIfTrue(this bool? value, Visibility hiddenValue = Visibility.Hidden)
    {
        // Null counts as false, so it returns the hidden value.
        return (value.HasValue && value.Value).VisibleIfTrue(hiddenValue);
    }

    public static Visibility VisibleIfFalse(this bool? value, Visibility hiddenValue = Visibility.Hidden)
    {
        // Null counts as false, so it returns Visible.
        return (value.HasValue && value.Value).VisibleIfFalse(hiddenValue);
    }
}
