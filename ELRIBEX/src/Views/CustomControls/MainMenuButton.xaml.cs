/*
 * A clickable menu card that wraps an inner button and a content presenter from its markup,
 * exposing texts, icon, tooltip, appearance, card style and orientation as dependency properties.
 * Card style and orientation choose a named Style and DataTemplate from the control's own
 * resources and push them onto the inner elements. Title and subtitle drive two computed
 * visibility properties. Clicks on the inner button are raised again as this control's own
 * bubbling Click routed event.
 */
using ELRIBEX.Components.Helpers;
using HugeIconsWPF;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Wpf.Ui.Controls;

namespace ELRIBEX.Views.CustomControls;

public partial class MainMenuButton : UserControl, System.ComponentModel.INotifyPropertyChanged, IAppearanceControl
{
    public MainMenuButton()
    {
        InitializeComponent();

        // Set the button style based on the current Card Style
        // and update the layout
        Loaded += (_, _) =>
        {
            NotifyPropertyChanged(nameof(IsTextsVisible));
            NotifyPropertyChanged(nameof(IsSubTitleVisible));
            // Default values never fire change callbacks, so with CardStyle left at Secondary and
            // CardOrientation at Horizontal the style and template would never be applied without
            // this pass on Loaded.
            ApplyCardStyle();
            ApplyLayout();
        };
    }

    #region PropertyChanged

    public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// With no argument the calling member's name is used, so the ActionTitle setter raises
    /// "ActionTitle".
    /// </summary>
    protected void NotifyPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
    }

    #endregion

    // ---------------------------------------------------------------
    // Computed text visibility (read-only from host's perspective)
    // ---------------------------------------------------------------
    public static readonly DependencyProperty IsTextsVisibleProperty =
        DependencyProperty.Register(nameof(IsTextsVisible), typeof(Visibility), typeof(MainMenuButton),
            new PropertyMetadata(Visibility.Collapsed));

    /// <summary>
    /// Both start Collapsed and only UpdateTextVisibility recomputes them, so a card with neither
    /// title nor subtitle keeps its text area hidden.
    /// </summary>
    public static readonly DependencyProperty IsSubTitleVisibleProperty =
        DependencyProperty.Register(nameof(IsSubTitleVisible), typeof(Visibility), typeof(MainMenuButton),
            new PropertyMetadata(Visibility.Collapsed));

    public Visibility IsTextsVisible
    {
        get => (Visibility)GetValue(IsTextsVisibleProperty);
        // The CLR setter is private, and UpdateTextVisibility is its only writer in this class.
        private set => SetValue(IsTextsVisibleProperty, value);
    }

    public Visibility IsSubTitleVisible
    {
        get => (Visibility)GetValue(IsSubTitleVisibleProperty);
        private set => SetValue(IsSubTitleVisibleProperty, value);
    }

    /// <summary>
    /// Whitespace counts as empty. Title "Play" with subtitle " " gives IsTextsVisible Visible and
    /// IsSubTitleVisible Collapsed, while two blank texts give Collapsed for both.
    /// </summary>
    private void UpdateTextVisibility()
    {
        var hasTitle = !string.IsNullOrWhiteSpace(ActionTitle);
        var hasSubTitle = !string.IsNullOrWhiteSpace(ActionSubTitle);

        IsTextsVisible = (hasTitle || hasSubTitle) ? Visibility.Visible : Visibility.Collapsed;
        IsSubTitleVisible = hasSubTitle ? Visibility.Visible : Visibility.Collapsed;
    }

    // ---------------------------------------------------------------
    // CardStyle
    // ---------------------------------------------------------------
    public static readonly DependencyProperty CardStyleProperty =
        DependencyProperty.Register(nameof(CardStyle), typeof(MainMenuCardStyle), typeof(MainMenuButton),
            new PropertyMetadata(MainMenuCardStyle.Secondary, OnCardStyleChanged));

    public MainMenuCardStyle CardStyle
    {
        get => (MainMenuCardStyle)GetValue(CardStyleProperty);
        set => SetValue(CardStyleProperty, value);
    }

    // ---------------------------------------------------------------
    // CardOrientation
    // ---------------------------------------------------------------
    public static readonly DependencyProperty CardOrientationProperty =
        DependencyProperty.Register(nameof(CardOrientation), typeof(Orientation), typeof(MainMenuButton),
            new PropertyMetadata(Orientation.Horizontal, OnCardStyleChanged));

    public Orientation CardOrientation
    {
        get => (Orientation)GetValue(CardOrientationProperty);
        set => SetValue(CardOrientationProperty, value);
    }

    /// <summary>
    /// This callback is registered for both CardStyle and CardOrientation, so a change to either
    /// one applies both the button style and the content template again.
    /// </summary>
    private static void OnCardStyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is MainMenuButton ctrl)
        {
            ctrl.ApplyCardStyle();
            ctrl.ApplyLayout();
        }
    }

    private void ApplyCardStyle()
    {
        // Returns early if the named inner button does not exist yet; the Loaded handler applies
        // the style later.
        if (button == null) return;

        var resourceKey = CardStyle == MainMenuCardStyle.Primary
            ? "PrimaryButtonStyle"
            : "SecondaryButtonStyle";

        // Only the control's own resource dictionary is indexed. A missing key, or a value that is
        // not a Style, leaves the current style unchanged.
        if (Resources[resourceKey] is Style st)
            button.Style = st;
    }

    /// <summary>
    /// Recomputed on each read, using the same key choice as ApplyCardStyle. A missing resource
    /// yields a new empty Style instead of null, and no change notification is raised when
    /// CardStyle changes.
    /// </summary>
    public Style ButtonStyle => Resources.Contains(
        CardStyle == MainMenuCardStyle.Primary ? "PrimaryButtonStyle" : "SecondaryButtonStyle")
        ? (Style)Resources[CardStyle == MainMenuCardStyle.Primary ? "PrimaryButtonStyle" : "SecondaryButtonStyle"]
        : new Style();

    private void ApplyLayout()
    {
        if (innerContent == null) return;

        var templateKey = CardOrientation == Orientation.Horizontal
            ? "HorizontalContentTemplate"
            : "VerticalContentTemplate";

        // A missing key, or a value that is not a DataTemplate, leaves the current ContentTemplate
        // in place.
        if (Resources[templateKey] is DataTemplate t)
            innerContent.ContentTemplate = t;
    }

    // ---------------------------------------------------------------
    // Appearance (Primary / Secondary / Danger)
    // ---------------------------------------------------------------
    public static readonly DependencyProperty AppearanceProperty =
        DependencyProperty.Register(nameof(Appearance), typeof(ControlAppearance), typeof(MainMenuButton),
            new PropertyMetadata(ControlAppearance.Secondary));

    /// <summary>
    /// No change callback is registered, so setting Appearance only stores the value for markup
    /// bindings to read.
    /// </summary>
    [System.ComponentModel.Bindable(true)]
    public ControlAppearance Appearance
    {
        get => (ControlAppearance)GetValue(AppearanceProperty);
        set => SetValue(AppearanceProperty, value);
    }

    // ---------------------------------------------------------------
    // Icon
    // ---------------------------------------------------------------
    public static readonly DependencyProperty ButtonSymbolProperty =
        DependencyProperty.Register(nameof(ButtonSymbol), typeof(HugeIconSymbol), typeof(MainMenuButton),
            new PropertyMetadata(default(HugeIconSymbol)));

    public HugeIconSymbol ButtonSymbol
    {
        get => (HugeIconSymbol)GetValue(ButtonSymbolProperty);
        // The extra notification runs only when the value is set through this CLR setter; values
        // from bindings or styles skip it, because the metadata has no callback.
        set
        {
            SetValue(ButtonSymbolProperty, value);
            NotifyPropertyChanged(nameof(ButtonSymbol));
        }
    }

    // ---------------------------------------------------------------
    // Texts
    // ---------------------------------------------------------------
    public static readonly DependencyProperty ActionTitleProperty =
        DependencyProperty.Register(nameof(ActionTitle), typeof(string), typeof(MainMenuButton),
            new PropertyMetadata(string.Empty, OnTextPropChanged));

    public static readonly DependencyProperty ActionSubTitleProperty =
        DependencyProperty.Register(nameof(ActionSubTitle), typeof(string), typeof(MainMenuButton),
            new PropertyMetadata(string.Empty, OnTextPropChanged));

    public string ActionTitle
    {
        get => (string)GetValue(ActionTitleProperty);
        set
        {
            // A CLR set updates visibility twice, once through OnTextPropChanged when the value
            // actually changes and again below. The result is the same either way.
            SetValue(ActionTitleProperty, value);
            NotifyPropertyChanged();
            UpdateTextVisibility();
        }
    }

    public string ActionSubTitle
    {
        get => (string)GetValue(ActionSubTitleProperty);
        set
        {
            SetValue(ActionSubTitleProperty, value);
            NotifyPropertyChanged();
            UpdateTextVisibility();
        }
    }

    /// <summary>
    /// Bindings and styles set the value without the CLR setter, so this callback is their only
    /// route to the visibility update.
    /// </summary>
    private static void OnTextPropChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is MainMenuButton ctrl) ctrl.UpdateTextVisibility();
    }

    // ---------------------------------------------------------------
    // Tooltip
    // ---------------------------------------------------------------
    public static readonly DependencyProperty ButtonTooltipProperty =
        DependencyProperty.Register(nameof(ButtonTooltip), typeof(string), typeof(MainMenuButton),
            new PropertyMetadata(string.Empty));

    public string ButtonTooltip
    {
        get => (string)GetValue(ButtonTooltipProperty);
        set
        {
            SetValue(ButtonTooltipProperty, value);
            NotifyPropertyChanged(nameof(ButtonTooltip));
        }
    }

    // ---------------------------------------------------------------
    // Click event (routed, host handles in XAML)
    // ---------------------------------------------------------------
    public static readonly RoutedEvent ClickEvent =
        EventManager.RegisterRoutedEvent(nameof(Click), RoutingStrategy.Bubble,
            typeof(RoutedEventHandler), typeof(MainMenuButton));

    public event RoutedEventHandler Click
    {
        add => AddHandler(ClickEvent, value);
        remove => RemoveHandler(ClickEvent, value);
    }

    /// <summary>
    /// RaiseEvent sets this control as the source, so handlers receive the MainMenuButton instead
    /// of the inner button.
    /// </summary>
    private void InnerButton_Click(object sender, RoutedEventArgs e)
    {
        RaiseEvent(new RoutedEventArgs(ClickEvent));
    }
}
