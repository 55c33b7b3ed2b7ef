/*
 * Lets XAML create a HugeIcon inline from a symbol name, an enum value, or positional symbol,
 * filled and stroke arguments. ProvideValue builds a new HugeIcon on each call. It always copies
 * Symbol and Filled, and copies FontSize or StrokeThickness only when they were given.
 */
using System;
using System.Windows.Markup;

namespace HugeIconsWPF;

[ContentProperty("Symbol")]
[MarkupExtensionReturnType(typeof(HugeIcon))]
public class HugeIconExtension : MarkupExtension
{
    public HugeIconExtension() { }

    public HugeIconExtension(HugeIconSymbol symbol) => (this.Symbol) = (symbol);

    public HugeIconExtension(string symbol)
    {
        // Matching ignores case. Enum.TryParse also accepts a numeric string, even one that
        // matches no member. Any other unknown name throws while the XAML loads.
        if (!Enum.TryParse<HugeIconSymbol>(symbol, true, out var parsedSymbol))
        {
            throw new ArgumentException($"Invalid icon symbol: {symbol}", nameof(symbol));
        }

        Symbol = parsedSymbol;
    }

    public HugeIconExtension(HugeIconSymbol symbol, bool filled)
        : this(symbol)
    {
        Filled = filled;
    }

    public HugeIconExtension(HugeIconSymbol symbol, bool filled, double strokeThickness)
        : this(symbol, filled)
    {
        StrokeThickness = strokeThickness;
    }

    [ConstructorArgument("symbol")]
    public HugeIconSymbol Symbol { get; set; }
    
    [ConstructorArgument("filled")]
    public bool Filled { get; set; }
    [ConstructorArgument("strokeThickness")]
    public double StrokeThickness { get; set; } = double.NaN;

    public double FontSize { get; set; } = double.NaN;

    public override object ProvideValue(IServiceProvider serviceProvider)
    {
        var icon = new HugeIcon
        {
            Symbol = Symbol,
            Filled = Filled
        };
        // A FontSize of zero or less is ignored, just like NaN, and the icon keeps its inherited
        // size.
        if (!double.IsNaN(FontSize) && FontSize > 0)
        {
            icon.FontSize = FontSize;
        }

        if (!double.IsNaN(StrokeThickness))
        {
            icon.StrokeThickness = StrokeThickness;
        }

        return icon;
    }
}
