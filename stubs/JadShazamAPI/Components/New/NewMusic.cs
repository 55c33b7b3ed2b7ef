// Stand-in for JadShazamAPI's NewMusic, the song model saved in the history files and passed everywhere.
using System.Diagnostics;
using Newtonsoft.Json;

namespace JadShazamAPI.Components.New
{
    [DebuggerDisplay("{FullName}")]
    public partial class NewMusic
    {
        private string id;

        /// <summary>The song's main id: as set, or else its Shazam id, Apple id or ISRC.</summary>
        [JsonIgnore]
        public string Id
        {
            get => FirstNonEmpty(id, GetShazamId(), GetAppleId(), ISRC) ?? "";
            set => id = value;
        }

        [JsonProperty("Id")]
        private string StoredId { get => id; set => id = value; }

        public string Title { get; set; }
        public string ShazamId { get; set; }
        public string AppleId { get; set; }
        public string ISRC { get; set; }
        public string ImageUrl { get; set; }
        public string PreviewAudio { get; set; }
        public string RelatedSongLink { get; set; }
        public string ReleaseYear { get; set; }
        public string LyricsLink { get; set; }

        public ArtistIdentifier Artists { get; set; } = new();
        public Identifier Album { get; set; } = new();
        public string[] Genres { get; set; } = [];
        public bool? IsExplicit { get; set; }
        public TimeSpan? Duration { get; set; }
        public DateTime FoundDate { get; set; }
        public bool IsLiked { get; set; }
        public Links Links { get; set; } = new();
        public OtherInfo OtherInfo { get; set; } = new();
        public MusicColors Colors { get; set; }

        [JsonIgnore] public string ArtistText => Artists?.DisplayText ?? "";

        /// <summary>"Artist - Title", or only the part that is known.</summary>
        [JsonIgnore]
        public string FullName => string.IsNullOrWhiteSpace(ArtistText) ? Title ?? "" : string.IsNullOrWhiteSpace(Title) ? ArtistText : $"{ArtistText} - {Title}";

        /// <summary>The Shazam id, or the one in the Shazam link.</summary>
        public string GetShazamId() =>
            FirstNonEmpty(ShazamId, Links != null && Links.TryGet(Link.Shazam, out var url) ? NewMusicExtensions.GetShazamId(url) : null) ?? "";

        /// <summary>The Apple Music id, or the one in the Apple Music song link.</summary>
        public string GetAppleId() =>
            FirstNonEmpty(AppleId, Links != null && Links.TryGet(Link.SongAppleMusic, out var url) ? NewMusicExtensions.GetAppleId(url) : null) ?? "";

        /// <summary>The ids this song is known by: its Shazam id, Apple id, ISRC, set id and the ids it had before a merge.</summary>
        public IEnumerable<string> GetIds()
        {
            var ids = new[] { GetShazamId(), GetAppleId(), ISRC, id,
                OtherInfo?.TryGet("Old_ShazamId", out string s) == true ? s : null,
                OtherInfo?.TryGet("Old_AppleId", out string a) == true ? a : null };
            return ids.Where(x => !string.IsNullOrWhiteSpace(x)).Distinct();
        }

        /// <summary>True when the id is one of this song's ids.</summary>
        public bool MatchesId(string musicId) => !string.IsNullOrWhiteSpace(musicId) && GetIds().Contains(musicId);

        /// <summary>True when the two songs share any id.</summary>
        public bool MatchesId(NewMusic music) => music != null && (ReferenceEquals(this, music) || music.GetIds().Any(MatchesId));

        /// <summary>
        /// Takes every value <paramref name="music"/> has into this song; values it lacks stay. An id that changes is
        /// kept in OtherInfo ("Old_ShazamId"/"Old_AppleId") so the song still matches it.
        /// </summary>
        public void MergeToThis(NewMusic music)
        {
            if (music == null || ReferenceEquals(music, this))
                return;
            KeepOld("Old_ShazamId", ShazamId, music.ShazamId);
            KeepOld("Old_AppleId", AppleId, music.AppleId);
            id = Pick(music.id, id);
            ShazamId = Pick(music.ShazamId, ShazamId);
            AppleId = Pick(music.AppleId, AppleId);
            ISRC = Pick(music.ISRC, ISRC);
            Title = Pick(music.Title, Title);
            ImageUrl = Pick(music.ImageUrl, ImageUrl);
            PreviewAudio = Pick(music.PreviewAudio, PreviewAudio);
            RelatedSongLink = Pick(music.RelatedSongLink, RelatedSongLink);
            ReleaseYear = Pick(music.ReleaseYear, ReleaseYear);
            LyricsLink = Pick(music.LyricsLink, LyricsLink);
            if (music.Artists != null && !music.Artists.IsAllEmpty())
                Artists = music.Artists;
            if (music.Album != null && !(music.Album.IsIdEmpty() && music.Album.IsNameEmpty()))
                Album = music.Album;
            if (music.Genres?.Length > 0)
                Genres = music.Genres;
            IsExplicit = music.IsExplicit ?? IsExplicit;
            Duration = music.Duration ?? Duration;
            if (FoundDate == default)
                FoundDate = music.FoundDate;
            IsLiked |= music.IsLiked;
            Colors = music.Colors ?? Colors;
            (Links ??= new()).Merge(music.Links);
            OtherInfo ??= new();
            foreach (var kv in music.OtherInfo ?? [])
                OtherInfo.TryAdd(kv.Key, kv.Value);
        }

        private void KeepOld(string key, string oldValue, string newValue)
        {
            if (!string.IsNullOrEmpty(oldValue) && !string.IsNullOrEmpty(newValue) && oldValue != newValue)
                (OtherInfo ??= new())[key] = oldValue;
        }

        /// <summary>Makes this song a copy of <paramref name="music"/>; with <paramref name="deep"/> the lists and links are copied too, otherwise shared.</summary>
        public void CopyFrom(NewMusic music, bool deep = true)
        {
            if (music == null)
                return;
            id = music.id;
            Title = music.Title;
            ShazamId = music.ShazamId;
            AppleId = music.AppleId;
            ISRC = music.ISRC;
            ImageUrl = music.ImageUrl;
            PreviewAudio = music.PreviewAudio;
            RelatedSongLink = music.RelatedSongLink;
            ReleaseYear = music.ReleaseYear;
            LyricsLink = music.LyricsLink;
            IsExplicit = music.IsExplicit;
            Duration = music.Duration;
            FoundDate = music.FoundDate;
            IsLiked = music.IsLiked;
            Colors = music.Colors;
            if (!deep)
            {
                (Artists, Album, Genres, Links, OtherInfo) = (music.Artists, music.Album, music.Genres, music.Links, music.OtherInfo);
                return;
            }
            Artists = music.Artists == null ? new() : new(music.Artists.Select(x => Identifier.Create(x.Id, x.Name)));
            if (music.Artists?.HasDisplayText == true)
                Artists.DisplayText = music.Artists.DisplayText;
            Album = music.Album == null ? new() : Identifier.Create(music.Album.Id, music.Album.Name);
            Genres = music.Genres?.ToArray() ?? [];
            Links = new();
            Links.Merge(music.Links);
            OtherInfo = new();
            foreach (var kv in music.OtherInfo ?? [])
                OtherInfo[kv.Key] = kv.Value;
        }

        /// <summary>A copy that shares nothing with this song.</summary>
        public NewMusic Clone()
        {
            var m = new NewMusic();
            m.CopyFrom(this);
            return m;
        }

        /// <summary>
        /// True when a value the pages show is missing: title, artists, or (except for <see cref="NewMusicExtensions.MissingValuesTolerence.Lenient"/>)
        /// the artwork, a Shazam id and a preview; <see cref="NewMusicExtensions.MissingValuesTolerence.Strict"/> also wants album, genres, ISRC and duration.
        /// </summary>
        public bool HasMissingValues(NewMusicExtensions.MissingValuesTolerence tolerence = default)
        {
            bool basic = string.IsNullOrWhiteSpace(Title) || Artists == null || Artists.IsAllEmpty();
            if (basic || tolerence == NewMusicExtensions.MissingValuesTolerence.Lenient)
                return basic;
            bool normal = string.IsNullOrWhiteSpace(ImageUrl) || string.IsNullOrWhiteSpace(GetShazamId()) || string.IsNullOrWhiteSpace(PreviewAudio);
            if (normal || tolerence != NewMusicExtensions.MissingValuesTolerence.Strict)
                return normal;
            return Album == null || Album.IsNameEmpty() || !(Genres?.Length > 0) || string.IsNullOrWhiteSpace(ISRC) || Duration == null;
        }

        public MusicGetterItem ToMusicGetterItem() => new()
        {
            ShazamId = GetShazamId(),
            AppleId = GetAppleId(),
            ISRC = ISRC,
            Title = Title,
            ArtistName = Artists?.GetFirstIdentifier().Name,
        };

        public override string ToString() => FullName;

        private static string Pick(string preferred, string fallback) => string.IsNullOrWhiteSpace(preferred) ? fallback : preferred;

        private static string FirstNonEmpty(params string[] values) => values.FirstOrDefault(x => !string.IsNullOrWhiteSpace(x));
    }
}
