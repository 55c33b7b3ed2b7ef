// Stand-in for JadShazamAPI's Identifier/ArtistIdentifier (an id-name pair and a song's artist list).
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace JadShazamAPI.Components.New
{
    public class Identifier
    {
        public string Id { get; set; } = "";
        public string Name { get; set; } = "";

        public static Identifier Create(string id, string name) => new() { Id = id ?? "", Name = name ?? "" };
        public static Identifier FromName(string name) => Create("", name);

        public bool IsIdEmpty() => string.IsNullOrWhiteSpace(Id);
        public bool IsNameEmpty() => string.IsNullOrWhiteSpace(Name);
        public Identifier[] ToArray() => [this];

        public override string ToString() => Name;
    }

    /// <summary>The artists of a song, with an optional display text that overrides the joined names.</summary>
    [JsonConverter(typeof(ArtistIdentifierConverter))]
    public class ArtistIdentifier : List<Identifier>
    {
        private string displayText;

        public ArtistIdentifier() { }
        public ArtistIdentifier(IEnumerable<Identifier> identifiers) : base(identifiers.Where(x => x != null)) { }

        public static implicit operator ArtistIdentifier(Identifier[] identifiers) => new(identifiers ?? []);

        public string DisplayText
        {
            get => string.IsNullOrWhiteSpace(displayText) ? GetCombinedNames() : displayText;
            set => displayText = value;
        }

        internal bool HasDisplayText => !string.IsNullOrWhiteSpace(displayText);

        public IEnumerable<string> GetNames() => this.Where(x => !x.IsNameEmpty()).Select(x => x.Name);

        public string GetCombinedNames()
        {
            var names = GetNames().ToList();
            return names.Count <= 1 ? names.FirstOrDefault() ?? "" : string.Join(", ", names[..^1]) + " & " + names[^1];
        }

        public bool IsAllEmpty() => this.All(x => x.IsIdEmpty() && x.IsNameEmpty());

        public Identifier GetFirstIdentifier() => this.FirstOrDefault() ?? new Identifier();

        public Identifier GetIdentifier(string id) => string.IsNullOrEmpty(id) ? null : this.FirstOrDefault(x => x.Id == id);

        /// <summary>These artists followed by the given ones whose id (or, without id, name) is not here yet.</summary>
        public ArtistIdentifier GetIdentifiers(params Identifier[] more)
        {
            var result = new ArtistIdentifier(this) { displayText = displayText };
            foreach (var x in more ?? [])
                if (x != null && !result.Any(r => x.IsIdEmpty() ? r.Name == x.Name : r.Id == x.Id))
                    result.Add(x);
            return result;
        }
    }

    /// <summary>Writes the artists as a list, or as {DisplayText, Items} when a display text is set.</summary>
    internal class ArtistIdentifierConverter : JsonConverter<ArtistIdentifier>
    {
        public override void WriteJson(JsonWriter writer, ArtistIdentifier value, JsonSerializer serializer)
        {
            var items = JArray.FromObject(value.ToList(), serializer);
            if (value.HasDisplayText)
                new JObject { ["DisplayText"] = value.DisplayText, ["Items"] = items }.WriteTo(writer);
            else
                items.WriteTo(writer);
        }

        public override ArtistIdentifier ReadJson(JsonReader reader, Type objectType, ArtistIdentifier existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            var token = JToken.Load(reader);
            if (token.Type == JTokenType.Null)
                return new ArtistIdentifier();
            var items = token is JObject o ? o["Items"] : token;
            var result = new ArtistIdentifier(items?.ToObject<List<Identifier>>(serializer) ?? []);
            if (token is JObject obj && obj["DisplayText"]?.Type == JTokenType.String)
                result.DisplayText = (string)obj["DisplayText"];
            return result;
        }
    }
}
