using Newtonsoft.Json;

namespace ELRIBEX.Components.Helpers
{
    /// <summary>
    /// A font choice kept in the settings: family name, size in device-independent pixels, OpenType
    /// weight and style.
    /// </summary>
    public class Font
    {
        public string FamilyName { get; set; } = "Segoe UI";
        public double FontSize { get; set; } = 16;
        public double FontWeight { get; set; } = 400;
        public bool Italic { get; set; }

        [JsonIgnore]
        public System.Windows.Media.FontFamily FontFamily => new(FamilyName);

        [JsonIgnore]
        public System.Windows.FontStyle FontStyle => Italic ? System.Windows.FontStyles.Italic : System.Windows.FontStyles.Normal;

        public Font() { }

        /// <summary>
        /// Takes a WinForms font (sizes in points, 96 DIPs per 72 points).
        /// </summary>
        public Font(System.Drawing.Font font)
        {
            FamilyName = font.FontFamily.Name;
            FontSize = font.SizeInPoints * 96.0 / 72.0;
            FontWeight = font.Bold ? 700 : 400;
            Italic = font.Italic;
        }

        public System.Drawing.Font ToDrawingFont1()
        {
            var style = (FontWeight >= 600 ? System.Drawing.FontStyle.Bold : System.Drawing.FontStyle.Regular)
                | (Italic ? System.Drawing.FontStyle.Italic : System.Drawing.FontStyle.Regular);
            return new System.Drawing.Font(FamilyName, (float)(FontSize * 72.0 / 96.0), style);
        }
    }
}
