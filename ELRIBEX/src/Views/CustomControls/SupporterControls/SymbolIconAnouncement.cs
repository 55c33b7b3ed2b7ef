/*
 * Exposes the announcement's icon as a SymbolRegular value, reading 0 when the icon is not a
 * SymbolIcon.
 */
using Wpf.Ui.Controls;

namespace ELRIBEX.Views.CustomControls.SupporterControls;

public class SymbolIconAnouncement : InfoWithIcon
{
    public SymbolRegular Symbol
    {
        get => ((Icon as SymbolIcon)?.Symbol) ?? 0;
        set
        {
            // Any other icon is replaced by a new SymbolIcon at font size 100, while an existing
            // one is updated in place.
            if (Icon as SymbolIcon is null)
            {
                Icon = new SymbolIcon()
                {
                    Symbol = value,
                    FontSize = 100
                };
                return;
            }
            (Icon as SymbolIcon)!.Symbol = value;
        }
    }
}
