/*
 * Blends two colors channel by channel, for both the WPF and the System.Drawing color types. The
 * override supplies the blend to the generic ValueLerper base, and the two static methods give the
 * same math without creating a lerper.
 */
using System.Windows;
using System.Windows.Media;

namespace ELRIBEX.Components.Animations;

public class ColorValueLerper : ValueLerper<Color>
{
    public static ColorValueLerper New(Color from, Color to, float seconds, Action<Color> setValue)
        => new ColorValueLerper(from, to, seconds, setValue);
    
    public ColorValueLerper(Color from, Color to, float seconds, Action<Color> setValue)
        : base(from, to, seconds, setValue)
    {
    }

    protected override Color Interpolate(Color from, Color to, float t)
    {
        // Each channel is from + (to − from) × t, cast to byte, which drops the fraction. For
        // example, red going from 0 to 255 at t = 0.5 gives 127.5, which is stored as 127. t = 0
        // returns from and t = 1 returns to.
        byte a = (byte)(from.A + (to.A - from.A) * t);
        byte r = (byte)(from.R + (to.R - from.R) * t);
        byte g = (byte)(from.G + (to.G - from.G) * t);
        byte b = (byte)(from.B + (to.B - from.B) * t);
        return Color.FromArgb(a, r, g, b);
    }

    public static Color Lerp(Color from, Color to, float t)
    {
        byte a = (byte)(from.A + (to.A - from.A) * t);
        byte r = (byte)(from.R + (to.R - from.R) * t);
        byte g = (byte)(from.G + (to.G - from.G) * t);
        byte b = (byte)(from.B + (to.B - from.B) * t);
        return Color.FromArgb(a, r, g, b);
    }

    public static System.Drawing.Color LerpDrawing(System.Drawing.Color from, System.Drawing.Color to, float t)
    {
        byte a = (byte)(from.A + (to.A - from.A) * t);
        byte r = (byte)(from.R + (to.R - from.R) * t);
        byte g = (byte)(from.G + (to.G - from.G) * t);
        byte b = (byte)(from.B + (to.B - from.B) * t);
        return System.Drawing.Color.FromArgb(a, r, g, b);
    }
}
