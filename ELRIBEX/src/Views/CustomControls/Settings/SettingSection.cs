/*
 * Declares a settings group control that shows a HugeIcons icon, a title and a description around
 * arbitrary content, drawn by a theme style keyed to this type.
 */
using HugeIconsWPF;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace ELRIBEX.Views.CustomControls.Settings;

/// <summary>
/// A section with an icon, a title, a description and a content area.
/// </summary>
[ContentProperty(nameof(Content))]
public class SettingSection : ContentControl
{
    /// <summary>
    /// When no icon is set, the section shows Setting07Icon.
    /// </summary>
    public static readonly DependencyProperty IconProperty =
        DependencyProperty.Register(nameof(Icon), typeof(HugeIconSymbol), typeof(SettingSection),
            new PropertyMetadata(HugeIconSymbol.Setting07Icon));

    /// <summary>
    /// Title and description default to empty strings, so the template gets null only if null is
    /// assigned.
    /// </summary>
    public static readonly DependencyProperty TitleProperty =
        DependencyProperty.Register(nameof(Title), typeof(string), typeof(SettingSection),
            new PropertyMetadata(string.Empty));

    public static readonly DependencyProperty DescriptionProperty =
        DependencyProperty.Register(nameof(Description), typeof(string), typeof(SettingSection),
            new PropertyMetadata(string.Empty));

    public HugeIconSymbol Icon
    {
        get => (HugeIconSymbol)GetValue(IconProperty);
        set => SetValue(IconProperty, value);
    }

    public string Title
    {
        get => (string)GetValue(TitleProperty);
        set => SetValue(TitleProperty, value);
    }

    public string Description
    {
        get => (string)GetValue(DescriptionProperty);
        set => SetValue(DescriptionProperty, value);
    }

    static SettingSection()
    {
        // Makes WPF look up the style keyed by SettingSection, and without it the control would
        // render with ContentControl's style.
        DefaultStyleKeyProperty.OverrideMetadata(typeof(SettingSection),
            new FrameworkPropertyMetadata(typeof(SettingSection)));
    }
}
