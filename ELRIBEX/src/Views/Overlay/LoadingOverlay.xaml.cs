/*
 * Shows a loading message with an optional second line. Its constructors chain from the
 * text-and-subtext form down to the parameterless one, so InitializeComponent always runs before
 * either text is set.
 */
using System.Windows;
using System.Windows.Controls;

namespace ELRIBEX.Views.Overlay;
/// <summary>
/// Interaction logic for LoadingOverlay.xaml
/// </summary>
public partial class LoadingOverlay : UserControl, IOverlay
{
    public LoadingOverlay()
    {
        InitializeComponent();
    }

    public LoadingOverlay(string text) : this()
    {
        LoadingText = text;
    }

    /// <summary>
    /// For example, ("Loading", "Step 1") first sets LoadingText to "Loading" and then
    /// SubLoadingText to "Step 1".
    /// </summary>
    public LoadingOverlay(string text, string subText) : this(text) {
        SubLoadingText = subText;
    }

    public string LoadingText
    {
        // If the named text element does not exist, the getter returns an empty string and the
        // setter does nothing.
        get => loadingText == null ? String.Empty : loadingText.Text;
        set { if (loadingText != null) loadingText.Text = value; }
    }

    public string SubLoadingText
    {
        get => subloadingText == null ? String.Empty : subloadingText.Text;
        set { if (subloadingText != null)  subloadingText.Text = value; }
    }

    public bool IsCancellable => false;

    UIElement IOverlay.Content => this;

    public event Action? OnOverlayProcessFinished;

    public void RequestClose() => OnOverlayProcessFinished?.Invoke();
}
