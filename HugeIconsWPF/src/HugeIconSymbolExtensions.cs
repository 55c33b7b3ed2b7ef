using System;

namespace HugeIconsWPF;

public static class HugeIconSymbolExtensions
{
    /// <summary>
    /// Gets a string representation of a HugeIconSymbol
    /// </summary>
    public static string GetString(this HugeIconSymbol icon)
    {
        // Code points above 0xFFFF give a two-char surrogate pair; invalid code points throw.
        return char.ConvertFromUtf32((int)icon);
    }

    /// <summary>
    /// Gets a HugeIconSymbol from a string representation.
    /// </summary>
    /// <param name="iconStr">
    /// The string representation of the icon. Should be a single character containing a single UTF-32 icon (i.e. a surrogate pair).
    /// </param>
    public static HugeIconSymbol GetHugeIcon(this string iconStr)
    {
        if (string.IsNullOrEmpty(iconStr))
        {
            return HugeIconSymbol.Empty;
        }
    
        // Only the first code point is read; a lone surrogate throws. Unknown values map to Empty.
        int iconValue = char.ConvertToUtf32(iconStr, 0);
        if (!Enum.IsDefined(typeof(HugeIconSymbol), iconValue))
        {
            return HugeIconSymbol.Empty;
        }

        return (HugeIconSymbol)iconValue;
    }
}
