using ELRIBEX.Views.Pages;
using JadShazamAPI.Components.New;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ELRIBEX.Components.Data.Playlist.New_2026
{
    /// <summary>
    /// The Discovery lists computed from the library: top tracks (the songs identified most often in
    /// a period) and recommendations (songs related to several of the user's songs, not yet in the
    /// history).
    /// </summary>
    public static class LibraryRanking
    {
        /// <summary>
        /// Songs identified within the last <paramref name="period"/> days before <paramref name="now"/>
        /// (All: any time), one per song id, most identified first; ties go to the latest identified.
        /// </summary>
        public static List<NewMusic> TopTracks(IEnumerable<NewMusic> history, TopTrackFilter period, DateTime now, int max = 50)
        {
            var from = period == TopTrackFilter.All ? DateTime.MinValue : now.AddDays(-(int)period);
            var groups = new List<(NewMusic first, int count, DateTime last)>();
            foreach (var m in history ?? [])
            {
                if (m == null || m.FoundDate < from || m.FoundDate > now) continue;
                int i = groups.FindIndex(g => g.first.MatchesId(m));
                if (i < 0) groups.Add((m, 1, m.FoundDate));
                else groups[i] = (groups[i].first, groups[i].count + 1, m.FoundDate > groups[i].last ? m.FoundDate : groups[i].last);
            }
            return groups.OrderByDescending(g => g.count).ThenByDescending(g => g.last)
                         .Take(max).Select(g => g.first).ToList();
        }

        /// <summary>
        /// Merges the related lists of several seed songs: a song named by more lists ranks higher,
        /// then by first appearance; songs of <paramref name="known"/> and repeats are dropped.
        /// </summary>
        public static List<NewMusic> Recommend(IEnumerable<IEnumerable<NewMusic>> relatedLists, IEnumerable<NewMusic> known, int max = 50)
        {
            var knownList = (known ?? []).Where(k => k != null).ToList();
            var picks = new List<(NewMusic music, int count, int order)>();
            int order = 0;
            foreach (var list in relatedLists ?? [])
            {
                var seenInThisList = new List<NewMusic>();
                foreach (var m in list ?? [])
                {
                    if (m == null || string.IsNullOrEmpty(m.Id) || knownList.Any(k => k.MatchesId(m))) continue;
                    if (seenInThisList.Any(s => s.MatchesId(m))) continue;
                    seenInThisList.Add(m);
                    int i = picks.FindIndex(p => p.music.MatchesId(m));
                    if (i < 0) picks.Add((m, 1, order++));
                    else picks[i] = (picks[i].music, picks[i].count + 1, picks[i].order);
                }
            }
            return picks.OrderByDescending(p => p.count).ThenBy(p => p.order).Take(max).Select(p => p.music).ToList();
        }
    }
}
