/*
 * Renders icons to frozen bitmaps for use wherever an ImageSource is needed. Both public overloads
 * go through RenderToImageSource. It places the icon on a canvas of the requested size with the
 * given background, runs layout by hand, and draws the canvas into a RenderTargetBitmap. The
 * symbol overload builds a fresh square icon whose font size equals the requested side.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Controls;

namespace HugeIconsWPF;

public static class HugeIconExtensions
{
    /// <summary>
    /// Converts a HugeIconSymbol to an ImageSource
    /// </summary>
    public static ImageSource ToImageSource(
        this HugeIconSymbol symbol, 
        Brush foreground, 
        Brush background,
        double size,
        bool filled = false,
        double? strokeThickness = null,
        double dpi = 96.0)
    {
        // A null strokeThickness becomes NaN, the same unset value HugeIcon has by default.
        var icon = new HugeIcon
        {
            Symbol = symbol,
            Foreground = foreground,
            Filled = filled,
            FontSize = size,
            StrokeThickness = strokeThickness ?? double.NaN
        };

        return icon.RenderToImageSource(background, size, size, dpi);
    }

    /// <summary>
    /// Converts a FontIcon to an ImageSource
    /// </summary>
    public static ImageSource ToImageSource(
        this HugeIcon icon,
        Brush background,
        double width,
        double height,
        double dpi = 96.0)
    {
        return icon.RenderToImageSource(background, width, height, dpi);
    }

    private static ImageSource RenderToImageSource(
        this HugeIcon icon,
        Brush background,
        double width,
        double height,
        double dpi)
    {
        // Create a canvas to measure and arrange the icon properly
        var canvas = new Canvas
        {
            Width = width,
            Height = height,
            Background = background
        };

        // The icon must not already have a parent, because adding it to the canvas would then
        // fail. It also keeps the new size and the canvas as its parent afterwards.
        icon.Width = width;
        icon.Height = height;
        Canvas.SetLeft(icon, 0);
        Canvas.SetTop(icon, 0);
        canvas.Children.Add(icon);
        
        // The canvas is never shown on screen, so Measure and Arrange are called directly; without
        // them nothing is laid out to draw.
        canvas.Measure(new Size(width, height));
        canvas.Arrange(new Rect(0, 0, width, height));
        canvas.UpdateLayout();

        // Scaled by dpi/96 and rounded up, so a width of 20.5 gives 21 pixels at 96 dpi and 41 at 192.
        var renderTarget = new RenderTargetBitmap(
            (int)Math.Ceiling(width * dpi / 96.0),
            (int)Math.Ceiling(height * dpi / 96.0),
            dpi,
            dpi,
            PixelFormats.Pbgra32);
            
        renderTarget.Render(canvas);
        // Freezing makes the bitmap read-only so it can be used from other threads.
        renderTarget.Freeze();
        return renderTarget;
    }
}
