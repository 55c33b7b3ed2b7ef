using ELRIBEX.Components.Animations;
using ELRIBEX.New_2026.Supporters;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace ELRIBEX.Views.CustomControls.SupporterControls;

/// <summary>
/// Supporter badge that displays a label with a crown icon.
/// </summary>
public partial class SupporterBadge : UserControl
{
    public SupporterBadge()
    {
        this.InitializeComponent();
        // Starts hidden, and only a supporter info change with a permitted tier fades it in.
        this.BadgeBorder.Visibility = Visibility.Collapsed;
        // Listens only while loaded, so the static event does not keep a discarded badge alive.
        // Subscribing sends the current info, so a badge loaded again catches up at once.
        this.Loaded += (s, e) =>
        {
            SupporterSystem.OnUserSupporterInfoChanged -= this.SupporterSystem_OnUserSupporterInfoChanged;
            SupporterSystem.OnUserSupporterInfoChanged += this.SupporterSystem_OnUserSupporterInfoChanged;
        };
        this.Unloaded += (s, e) => SupporterSystem.OnUserSupporterInfoChanged -= this.SupporterSystem_OnUserSupporterInfoChanged;
    }

    ~SupporterBadge()
    {
        // Unsubscribes from the static event so that it stops calling back into this badge.
        SupporterSystem.OnUserSupporterInfoChanged -= this.SupporterSystem_OnUserSupporterInfoChanged;
    }

    private void SupporterSystem_OnUserSupporterInfoChanged(UserSupporterInfo obj)
    {
        // A null info leaves the badge in its current state instead of hiding it.
        if (obj is null)
        {
            return;
        }

        bool isPermitted = obj?.IsSupporter(SupporterSystem.SupporterTiers.Supporter) ?? false;
        // The second argument is true when the user is not a Supporter, so the badge fades out in
        // that case and fades in otherwise.
        FadeAnimation.Fade(this.BadgeBorder, isPermitted is false);
    }

    /// <summary>
    /// Whether the label text is visible. Defaults to true.
    /// </summary>
    [Category("Appearance")]
    [Bindable(true)]
    public bool ShowLabel
    {
        get => (bool)GetValue(ShowLabelProperty);
        set => SetValue(ShowLabelProperty, value);
    }

    public static readonly DependencyProperty ShowLabelProperty =
        DependencyProperty.Register(nameof(ShowLabel), typeof(bool), typeof(SupporterBadge),
            new PropertyMetadata(true, OnShowLabelChanged));

    /// <summary>
    /// The size variant of the badge.
    /// </summary>
    [Category("Appearance")]
    [Bindable(true)]
    public BadgeSize Size
    {
        get => (BadgeSize)GetValue(SizeProperty);
        set => SetValue(SizeProperty, value);
    }

    public static readonly DependencyProperty SizeProperty =
        DependencyProperty.Register(nameof(Size), typeof(BadgeSize), typeof(SupporterBadge),
            new PropertyMetadata(BadgeSize.Medium, OnSizeChanged));

    private static void OnShowLabelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        SupporterBadge? @this = d as SupporterBadge;
        if (@this is not null)
        {
            // Only the label collapses, so the crown icon stays visible on its own.
            @this.BadgeLabel.Visibility = (bool)e.NewValue ? Visibility.Visible : Visibility.Collapsed;
        }
    }

    /// <summary>
    /// The size change currently has no effect on layout.
    /// </summary>
    private static void OnSizeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
    }

    public enum BadgeSize
    {
        Small,
        Medium
    }
}
