using JadShazamAPI.Components.New;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ELRIBEX.Views.Pages.MusicListPage
{
    /// <summary>
    /// The song list page's orders and search: the list's own order (newest first for the history),
    /// its reverse, title or artist A-Z; the search keeps songs whose title, artists or album hold
    /// every word of the text (case-insensitive).
    /// </summary>
    public static class SongListFilter
    {
        public const string Order = "order", Reverse = "reverse", Title = "title", Artist = "artist";

        public static readonly string[] Keys = [Order, Reverse, Title, Artist];

        public static List<NewMusic> Apply(IEnumerable<NewMusic> songs, string? key, string? search)
        {
            var list = (songs ?? []).Where(m => m != null).ToList();
            var words = (search ?? string.Empty).Split(' ', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            if (words.Length > 0)
                list = list.Where(m => words.All(w => Text(m).Contains(w, StringComparison.CurrentCultureIgnoreCase))).ToList();
            return key switch
            {
                Reverse => Enumerable.Reverse(list).ToList(),
                Title => list.OrderBy(m => m.Title ?? string.Empty, StringComparer.CurrentCultureIgnoreCase).ToList(),
                Artist => list.OrderBy(m => m.ArtistText, StringComparer.CurrentCultureIgnoreCase)
                              .ThenBy(m => m.Title ?? string.Empty, StringComparer.CurrentCultureIgnoreCase).ToList(),
                _ => list,
            };
        }

        private static string Text(NewMusic m) => $"{m.Title} {m.ArtistText} {m.Album?.Name}";

        /// <summary>How many songs are copies of an earlier one (same id), i.e. what a duplicate removal drops.</summary>
        public static int CountDuplicates(IEnumerable<NewMusic> songs)
        {
            var kept = new List<NewMusic>();
            int count = 0;
            foreach (var m in songs ?? [])
            {
                if (m == null) continue;
                if (kept.Any(k => k.MatchesId(m))) count++;
                else kept.Add(m);
            }
            return count;
        }
    }
}
