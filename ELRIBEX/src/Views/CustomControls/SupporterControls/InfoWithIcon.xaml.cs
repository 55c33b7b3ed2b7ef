/*
 * Shows an icon together with a title and a message, and each text block collapses while its text
 * is empty. Every constructor leads to the parameterless one, which builds the XAML and clears
 * both texts. The icon-taking constructor then sets Icon, and the other constructors first wrap a
 * resource name, a Fluent symbol, a huge-icon symbol or any element into an icon.
 */
using HugeIconsWPF;
using ELRIBEX.Components.Scripts;
using ELRIBEX.Views.CustomControls.Icons;
using Wpf.Ui.Controls;
using System.Windows;
using System.Windows.Controls;

namespace ELRIBEX.Views.CustomControls.SupporterControls;

public partial class InfoWithIcon : UserControl
{
    public InfoWithIcon()
    {
        InitializeComponent();
        InfoTitle = "";
        InfoMessage = "";
    }
    public InfoWithIcon(IconElement icon) : this()
    {
        this.Icon = icon;
    }

    /// <summary>
    /// Resource icons are given size 134, while the symbol overloads below use 14.
    /// </summary>
    public InfoWithIcon(string iconResourceName) 
        : this(new ResourceIcon(iconResourceName) { IconSize = 134 }) { }

    public InfoWithIcon(Wpf.Ui.Controls.SymbolRegular symbol)
        : this(new SymbolIcon(symbol, 14, false)) { }

    public InfoWithIcon(HugeIconSymbol symbol)
        : this(new HugeIcon(symbol, 14, false)) { }

    public InfoWithIcon(FrameworkElement content)
        : this(new ContentIcon(content)) { }
    public StackPanel GetXamlContent()
    {
        return this.panel;
    }
    /// <summary>
    /// The coerce callback turns an assigned icon source into an icon element before it is stored.
    /// </summary>
    public static readonly DependencyProperty IconProperty =
        DependencyProperty.Register(
            nameof(Icon),
            typeof(IconElement),
            typeof(InfoWithIcon),
            new PropertyMetadata(null, null,
            coerceValueCallback: Wpf.Ui.Converters.IconSourceElementConverter.ConvertToIconElement
));

    [System.ComponentModel.Bindable(true)]
    [System.ComponentModel.Category("Appearance")]
    public IconElement Icon
    {
        get { return (IconElement)GetValue(IconProperty); }
        set { SetValue(IconProperty, value); }
    }
    public string InfoMessage
    {
        // Before InitializeComponent the text block is null; the getter then returns an empty
        // string and the setter drops the value.
        get => this.message is null ? "" : this.message.Text;
        set
        {
            if (this.message is not null)
            {
                this.message.Text = value;
                // An empty or null value collapses the block so it takes no space, and any other
                // value makes it visible; InfoTitle below follows the same rule.
                this.message.Visibility = (!string.IsNullOrEmpty(value)).VisibleIfTrue(Visibility.Collapsed);
            }
        }
    }
    public string InfoTitle
    {
        get => this.title is null ? "" : this.title.Text;
        set
        {
            if (this.title is not null)
            {
                this.title.Text = value;
                this.title.Visibility = (!string.IsNullOrEmpty(value)).VisibleIfTrue(Visibility.Collapsed);
            }
        }
    }
}
