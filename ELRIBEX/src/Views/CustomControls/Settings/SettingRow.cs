/*
 * Declares a settings row control whose look comes from a theme style, exposing a label and a
 * description as dependency properties so markup can bind or style them.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace ELRIBEX.Views.CustomControls.Settings;

/// <summary>
/// A row with a label and a description beside its content.
/// </summary>
[ContentProperty(nameof(Content))]
public class SettingRow : ContentControl
{
    /// <summary>
    /// Both text properties default to an empty string rather than null.
    /// </summary>
    public static readonly DependencyProperty LabelProperty =
        DependencyProperty.Register(nameof(Label), typeof(string), typeof(SettingRow),
            new PropertyMetadata(string.Empty));

    public static readonly DependencyProperty DescriptionProperty =
        DependencyProperty.Register(nameof(Description), typeof(string), typeof(SettingRow),
            new PropertyMetadata(string.Empty));

    public string Label
    {
        get => (string)GetValue(LabelProperty);
        set => SetValue(LabelProperty, value);
    }

    public string Description
    {
        get => (string)GetValue(DescriptionProperty);
        set => SetValue(DescriptionProperty, value);
    }

    static SettingRow()
    {
        // Points the default style key at this type, so WPF looks up the style keyed by SettingRow
        // instead of ContentControl's.
        DefaultStyleKeyProperty.OverrideMetadata(typeof(SettingRow),
            new FrameworkPropertyMetadata(typeof(SettingRow)));
    }
}
