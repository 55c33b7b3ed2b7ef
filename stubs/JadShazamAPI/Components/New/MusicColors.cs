// Stand-in for JadShazamAPI's MusicColors (the artwork colours of a song).
using System.Drawing;
using JadShazamAPI.Components.Classes;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace JadShazamAPI.Components.New
{
    [JsonConverter(typeof(MusicColorsConverter))]
    public class MusicColors
    {
        public Color textColor1 { get; set; }
        public Color textColor2 { get; set; }
        public Color textColor3 { get; set; }
        public Color background { get; set; }

        public virtual Color Background => background;
        public virtual Color TextColor1 => textColor1;
        public virtual Color TextColor2 => textColor2;
        public virtual Color TextColor3 => textColor3;
    }

    /// <summary>Saves only the four artwork colours, as hex, whatever subclass holds them; reads them back as <see cref="MusicColors"/>.</summary>
    internal class MusicColorsConverter : JsonConverter<MusicColors>
    {
        public override void WriteJson(JsonWriter writer, MusicColors value, JsonSerializer serializer) =>
            new JObject
            {
                ["textColor1"] = JoeColorConverter.ToHex(value.textColor1),
                ["textColor2"] = JoeColorConverter.ToHex(value.textColor2),
                ["textColor3"] = JoeColorConverter.ToHex(value.textColor3),
                ["background"] = JoeColorConverter.ToHex(value.background),
            }.WriteTo(writer);

        public override MusicColors ReadJson(JsonReader reader, Type objectType, MusicColors existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            if (JToken.Load(reader) is not JObject o)
                return null;
            Color Read(string key) => JoeColorConverter.GetColorFromHex(o[key]?.Type == JTokenType.String ? (string)o[key] : null);
            return new MusicColors { textColor1 = Read("textColor1"), textColor2 = Read("textColor2"), textColor3 = Read("textColor3"), background = Read("background") };
        }
    }
}
