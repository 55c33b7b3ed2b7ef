using System.Windows.Media.Imaging;

namespace ELRIBEX.Components.Helpers;
using System.Windows;

/// <summary>
/// Static helper for backward compatibility with code that needs the default image paths.
/// New code should use <see cref="DefaultImageViewModal.Instance"/> instead.
/// </summary>
public static class DefaultImage1
{
    /// <summary>
    /// Static constructor ensures <see cref="DefaultImageViewModal.Instance"/> is initialized
    /// before any static property access, so the theme-changed subscription is always active.
    /// </summary>
    static DefaultImage1()
    {
        // Touching Instance builds the singleton, which subscribes to theme changes and sets the
        // application-wide ImageNotFound resource.
        _ = DefaultImageViewModal.Instance;
    }

    /// <summary>
    /// Each call loads the resource anew for the theme current at that moment; no result is cached
    /// here.
    /// </summary>
    public static BitmapImage? GetLowQ() => BitmapGetter.FromResource(GetLowQPath());

    public static BitmapImage? GetHighQ() => BitmapGetter.FromResource(GetHighQPath());

    public static BitmapImage? GetExplore() => BitmapGetter.FromResource(GetExplorePath());

    private static string GetExplorePath()
    {
        // This path is relative; FromResource adds the pack prefix.
        return "Images/explore.png";
    }

    /// <summary>
    /// Low and high paths are the same URI; only the theme changes it.
    /// </summary>
    public static string DefaultImageLow => LowResourcePath;

    public static BitmapImage? DefaultImageLowSource => GetLowQ();

    public static string DefaultImageHigh => HighResourcePath;

    /// <summary>
    /// Returns the theme-aware full resource pack URI for the "low quality" default image.
    /// </summary>
    public static string GetLowQPath() => GetLowQFullPath();

    /// <summary>
    /// Returns the theme-aware full resource pack URI for the "high quality" default image
    /// (same as low—brightness-variant images).
    /// </summary>
    public static string GetHighQPath() => GetHighQFullPath();

    /// <summary>
    /// Returns the full pack URI for the theme-aware "not found" image in low quality.
    /// </summary>
    public static string GetLowQFullPath() => DefaultImageViewModal.GetImagePath();

    /// <summary>
    /// Returns the full pack URI for the theme-aware "not found" image.
    /// (High and low use the same path—brightness-variant images.)
    /// </summary>
    public static string GetHighQFullPath() => DefaultImageViewModal.GetImagePath();

    /// <summary>
    /// Returns the full resource pack URI for the low quality default image (same as GetLowQPath).
    /// </summary>
    public static string LowResourcePath => GetLowQFullPath();

    /// <summary>
    /// Returns the full resource pack URI for the high quality default image (same as LowResourcePath).
    /// </summary>
    public static string HighResourcePath => GetHighQFullPath();
}
