// Stand-in for JadShazamAPI's MusicColors (the artwork colours of a song).
using System.Drawing;
using JadShazamAPI.Components.Classes;
using Newtonsoft.Json;

namespace JadShazamAPI.Components.New
{
    public class MusicColors
    {
        [JsonIgnore] public Color textColor1 { get; set; }
        [JsonIgnore] public Color textColor2 { get; set; }
        [JsonIgnore] public Color textColor3 { get; set; }
        [JsonIgnore] public Color background { get; set; }

        [JsonIgnore] public virtual Color Background => background;
        [JsonIgnore] public virtual Color TextColor1 => textColor1;
        [JsonIgnore] public virtual Color TextColor2 => textColor2;
        [JsonIgnore] public virtual Color TextColor3 => textColor3;

        // Saved as hex so the history files stay plain JSON.
        [JsonProperty("textColor1")] private string Text1Hex { get => JoeColorConverter.ToHex(textColor1); set => textColor1 = JoeColorConverter.GetColorFromHex(value); }
        [JsonProperty("textColor2")] private string Text2Hex { get => JoeColorConverter.ToHex(textColor2); set => textColor2 = JoeColorConverter.GetColorFromHex(value); }
        [JsonProperty("textColor3")] private string Text3Hex { get => JoeColorConverter.ToHex(textColor3); set => textColor3 = JoeColorConverter.GetColorFromHex(value); }
        [JsonProperty("background")] private string BackgroundHex { get => JoeColorConverter.ToHex(background); set => background = JoeColorConverter.GetColorFromHex(value); }

        public bool IsEmpty() => background.IsEmpty && textColor1.IsEmpty && textColor2.IsEmpty && textColor3.IsEmpty;
    }
}
