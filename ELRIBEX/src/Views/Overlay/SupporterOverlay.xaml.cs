/*
 * Shows the supporter feature-locked panel and closes when a plan is subscribed, when exploring is
 * requested or when its close button is clicked.
 */
using System.Windows.Controls;
using ELRIBEX.Views.CustomControls.SupporterControls;

namespace ELRIBEX.Views.Overlay;

public partial class SupporterOverlay : UserControl, IOverlay, IOverlayStyle
{
    public System.Windows.UIElement Content => this;
    public bool IsCancellable => true;
    public event Action? OnOverlayProcessFinished;

    /// <summary>
    /// Each instance gets its own style. It blurs by 8 and dims by 0.70 instead of Modal's 10 and
    /// 0.90, and it hides the shared cancel button because the control has its own close button.
    /// </summary>
    public OverlayStyle Style { get; } = new()
    {
        DisableRoot = true,
        BlurBackground = true,
        BlurRadius = 8,
        DimOpacity = 0.70,
        ShowCancelButton = false,
    };

    public SupporterOverlay()
    {
        InitializeComponent();
        // These subscriptions are made in the constructor, so any of these events from the
        // embedded content raises OnOverlayProcessFinished.
        SupporterContent.PlanSubscribed += RequestClose;
        SupporterContent.ExploreRequested += RequestClose;
    }

    public void RequestClose() => OnOverlayProcessFinished?.Invoke();

    private void CloseBtn_Click(object sender, System.Windows.RoutedEventArgs e) => RequestClose();
}
