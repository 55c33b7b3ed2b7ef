// Stands in for the Shazam library's track lookup, related songs and detail filling, asked of the recognition service.
using JadShazamAPI.Recognition;

namespace JadShazamAPI.Components.New
{
    public static class MusicGetter
    {
        /// <summary>The song by its Shazam id, Apple id or ISRC; without ids the best search hit for title and artist. Null when unknown or offline.</summary>
        public static async Task<NewMusic> GetMusicAsync(MusicGetterItem item)
        {
            if (item == null) return null;
            try
            {
                if (item.HasAnyId())
                    return ShazamService.ToMusic(await ShazamService.GetJsonAsync(
                        $"/shazam/track?id={E(item.ShazamId)}&appleId={E(item.AppleId)}&isrc={E(item.ISRC)}") as Newtonsoft.Json.Linq.JObject);
                string q = $"{item.Title} {item.ArtistName}".Trim();
                if (q.Length == 0) return null;
                return ShazamService.ToMusics(await ShazamService.GetJsonAsync($"/shazam/search?q={E(q)}&limit=1")).FirstOrDefault();
            }
            catch (HttpRequestException) { return null; }
        }

        /// <summary>Same lookup; the service has no slower, fuller path.</summary>
        public static Task<NewMusic> FillMusicInformationFastAsync(MusicGetterItem item) => GetMusicAsync(item);

        internal static string E(string s) => Uri.EscapeDataString(s ?? "");
    }

    public partial class NewMusic
    {
        /// <summary>Looks the song up and merges what the service knows into it (only when values are missing, unless forced).</summary>
        public async Task FillInformationAsync(bool force = false)
        {
            if (!force && !HasMissingValues()) return;
            var got = await MusicGetter.GetMusicAsync(ToMusicGetterItem());
            if (got != null) MergeToThis(got);
        }

        public void FillInformation(bool force) => FillInformationAsync(force).GetAwaiter().GetResult();
    }
}

namespace JadShazamAPI.Components.Classes
{
    using JadShazamAPI.Components.New;

    public static class RelatedMusicGetter
    {
        public class MusicListEventArgs : EventArgs
        {
            public List<NewMusic> Musics { get; init; } = new();
        }

        /// <summary>The songs of a related-songs link (NewMusic.RelatedSongLink, or a bare song id). Empty when unknown or offline.</summary>
        public static async Task<MusicListEventArgs> GetMusics1(string link)
        {
            if (string.IsNullOrWhiteSpace(link)) return new();
            try
            {
                string url = link.StartsWith("http") ? link : "/shazam/related/" + MusicGetter.E(link);
                return new() { Musics = ShazamService.ToMusics(await ShazamService.GetJsonAsync(url)) };
            }
            catch (HttpRequestException) { return new(); }
        }

        /// <summary>As above, handing the list to <paramref name="onResult"/>; with <paramref name="fillInformation"/> incomplete songs are filled first.</summary>
        public static async Task GetMusics1(string link, bool fillInformation, EventHandler<MusicListEventArgs> onResult)
        {
            var r = await GetMusics1(link);
            if (fillInformation)
                foreach (var m in r.Musics) await m.FillInformationAsync();
            onResult?.Invoke(null, r);
        }
    }
}
