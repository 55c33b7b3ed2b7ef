using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using Wpf.Ui.Appearance;

namespace ELRIBEX.Components.Helpers;

/// <summary>
/// ViewModal-style helper that provides theme-aware not-found image with full INotifyPropertyChanged support.
/// Usage: set DataContext="{x:Static helpers:DefaultImageViewModal.Instance}", Image Source="{Binding ImageNotFound}".
/// </summary>
public class DefaultImageViewModal : INotifyPropertyChanged
{
    /// <summary>
    /// Created lazily by Instance; the getter does no locking, so first access from two threads
    /// could build two instances.
    /// </summary>
    private static DefaultImageViewModal? instance;

    public event PropertyChangedEventHandler? PropertyChanged;

    protected void NotifyPropertyChanged(string propertyName)
    {
        if (PropertyChanged != null)
            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// Builds the WPF pack-URI for an image given its relative path within the application assembly.
    /// </summary>
    public static string GetResourcePath(string relativePath) =>
        "pack://application:,,,/" + relativePath;

    /// <summary>
    /// Returns the theme-aware image pack URI for the current app theme.
    /// </summary>
    public static string GetImagePath()
    {
        // Any theme other than Dark, including high contrast, maps to the Light image.
        string theme = ApplicationThemeManager.GetAppTheme() == ApplicationTheme.Dark ? "Dark" : "Light";
        return GetResourcePath($"Images/ImageNotFound_{theme}.png");
    }

    private DefaultImageViewModal()
    {
        ApplicationThemeManager.Changed += ApplicationThemeManager_Changed;
        // Runs the handler once at construction so the image and the app resource exist before the
        // first theme change; the accent colour argument is ignored.
        ApplicationThemeManager_Changed(ApplicationThemeManager.GetAppTheme(), Colors.Transparent);
    }

    /// <summary>
    /// A static event keeps the singleton reachable, so this finalizer does not run while the
    /// subscription holds it.
    /// </summary>
    ~DefaultImageViewModal()
    {
        ApplicationThemeManager.Changed -= ApplicationThemeManager_Changed;
    }

    private ImageSource? _imageNotFound;

    private void ApplicationThemeManager_Changed(
        ApplicationTheme currentApplicationTheme,
        Color systemAccent
    )
    {
        // Reloads the image on every theme change so bindings pick up the new variant through the
        // notification below.
        _imageNotFound = BitmapGetter.FromResource(GetImagePath());

        NotifyPropertyChanged(nameof(ImageNotFound));
        // Also update the application-wide "ImageNotFound" resource
        var app = Application.Current;
        // Throws if no Application exists, for example in a unit test or designer without one.
        app.Resources["ImageNotFound"] = ImageNotFound;
    }

    /// <summary>
    /// Singleton instance.
    /// </summary>
    public static DefaultImageViewModal Instance => instance ?? (instance = new DefaultImageViewModal());

    /// <summary>
    /// Theme-aware default image used when no real image is available.
    /// Bindable via DataContext (static Instance) for XAML MultiBinding / Image Source.
    /// </summary>
    public ImageSource? ImageNotFound => _imageNotFound ??= BitmapGetter.FromResource(GetImagePath());
}

/// <summary>
/// Provides standard WPF DefaultImages implementation.
/// Use this as a drop-in replacement for WinForms DefaultImages.ImageNotFound.
/// </summary>
public static class DefaultImages
{
    /// <summary>
    /// Gets the theme-aware "Image Not Found" image from WPF resources.
    /// </summary>
    public static ImageSource? ImageNotFound
    {
        // Picks between two images that are loaded once at type initialization and never reloaded.
        get
        {
            var app = ApplicationThemeManager.GetAppTheme();

            return app == ApplicationTheme.Dark
                ? ImageNotFoundDark
                : ImageNotFoundLight;
        }
    }

    public static readonly ImageSource? ImageNotFoundLight = BitmapGetter.FromResource(DefaultImageViewModal.GetResourcePath("Images/ImageNotFound_Light.png"));
    public static readonly ImageSource? ImageNotFoundDark = BitmapGetter.FromResource(DefaultImageViewModal.GetResourcePath("Images/ImageNotFound_Dark.png"));
}
