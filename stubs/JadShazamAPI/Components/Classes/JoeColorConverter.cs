// Stand-in for JadShazamAPI's JoeColorConverter (hex colour strings to System.Drawing colours).
using System.Drawing;
using System.Globalization;

namespace JadShazamAPI.Components.Classes
{
    public static class JoeColorConverter
    {
        /// <summary>Reads "rgb", "rrggbb" or "aarrggbb" with or without '#'; anything else gives an empty colour.</summary>
        public static Color GetColorFromHex(string hex)
        {
            hex = hex?.Trim().TrimStart('#');
            if (string.IsNullOrEmpty(hex) || !uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out uint v))
                return Color.Empty;
            return hex.Length switch
            {
                3 => Color.FromArgb(255, (int)(v >> 8 & 0xF) * 17, (int)(v >> 4 & 0xF) * 17, (int)(v & 0xF) * 17),
                6 => Color.FromArgb(255, (int)(v >> 16 & 0xFF), (int)(v >> 8 & 0xFF), (int)(v & 0xFF)),
                8 => Color.FromArgb((int)(v >> 24), (int)(v >> 16 & 0xFF), (int)(v >> 8 & 0xFF), (int)(v & 0xFF)),
                _ => Color.Empty,
            };
        }

        /// <summary>"aarrggbb", or null for an empty colour.</summary>
        public static string ToHex(Color color) => color.IsEmpty ? null : $"{color.A:x2}{color.R:x2}{color.G:x2}{color.B:x2}";
    }
}
