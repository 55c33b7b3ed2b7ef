/*
 * Displays one icon as a font glyph. Setting Symbol turns its numeric value into a character and
 * writes that character to Glyph. Filled chooses which font family resource draws the glyph; that
 * font reference is first set in OnInitialized and is set again, together with the glyph, whenever
 * Filled changes. StrokeThickness is only stored here; it inherits down the element tree and
 * forces a re-render when it changes.
 */
using System;
using System.Windows;
using Wpf.Ui.Controls;

namespace HugeIconsWPF;

public class HugeIcon : FontIcon
{
    public HugeIconSymbol Symbol
    {
        get => (HugeIconSymbol)GetValue(SymbolProperty);
        set => SetValue(SymbolProperty, value);
    }

    public bool Filled
    {
        get => (bool)GetValue(FilledProperty);
        set => SetValue(FilledProperty, value);
    }

    public double StrokeThickness
    {
        get => (double)GetValue(StrokeThicknessProperty);
        set => SetValue(StrokeThicknessProperty, value);
    }

    public HugeIcon() { }

    public HugeIcon(HugeIconSymbol symbol, double fontSize = 14, bool filled = false)
    {
        Symbol = symbol;
        Filled = filled;
        FontSize = fontSize;
    }

    protected override void OnInitialized(EventArgs e)
    {
        base.OnInitialized(e);
        SetFontReference();
    }

    private void OnGlyphChanged()
    {
        // SetCurrentValue changes the effective Glyph without replacing a binding or style setter
        // applied to it.
        SetCurrentValue(GlyphProperty, Symbol.GetString());
    }

    private void SetFontReference()
    {
        // A resource reference is used instead of a fixed value, so the font follows the keyed
        // resource if it is defined or replaced later in the tree.
        SetResourceReference(
            FontFamilyProperty,
            Filled ? "HugeIconFilled" : "HugeIconSystem"
        );
    }

    public static readonly DependencyProperty SymbolProperty = DependencyProperty.Register(
        nameof(Symbol),
        typeof(HugeIconSymbol),
        typeof(HugeIcon),
        new PropertyMetadata(HugeIconSymbol.Empty, (o, _) => ((HugeIcon)o).OnGlyphChanged())
    );

    public static readonly DependencyProperty FilledProperty = DependencyProperty.Register(
        nameof(Filled),
        typeof(bool),
        typeof(HugeIcon),
        new PropertyMetadata(false, OnFilledChanged)
    );

    private static void OnFilledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var icon = (HugeIcon)d;
        icon.SetFontReference();
        icon.OnGlyphChanged();
    }

    public static readonly DependencyProperty StrokeThicknessProperty = DependencyProperty.Register(
        nameof(StrokeThickness),
        typeof(double),
        typeof(HugeIcon),
        new FrameworkPropertyMetadata(
            double.NaN,
            FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.Inherits
        )
    );
}
