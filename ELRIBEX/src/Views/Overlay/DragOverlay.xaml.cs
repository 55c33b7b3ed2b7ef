/*
 * Shows a view while a drag is in progress; it returns no result and closes only when code calls
 * RequestClose.
 */
using System.Windows;
using System.Windows.Controls;

namespace ELRIBEX.Views.Overlay;
/// <summary>
/// Interaction logic for DragOverlay.xaml
/// </summary>
public partial class DragOverlay : UserControl, IOverlay
{
    public DragOverlay()
    {
        InitializeComponent();
    }

    /// <summary>
    /// The user cannot dismiss it.
    /// </summary>
    public bool IsCancellable => false;

    UIElement IOverlay.Content => this;

    public event Action? OnOverlayProcessFinished;
    public void RequestClose() => OnOverlayProcessFinished?.Invoke();
}
