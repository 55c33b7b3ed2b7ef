using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace ELRIBEX.Components.PlatformMatchers
{
    /// <summary>
    /// Shared scoring helpers of the platform matchers. Scores are 0..1 unless a member says it is
    /// a bonus or penalty, which is added to a matcher's weighted total (accept at 0.55, ISRC at 0.80).
    /// </summary>
    public static class MatcherUtils
    {
        private static readonly string[] AltWords = ["live", "remix", "acoustic", "instrumental", "karaoke", "sped up", "speed up", "slowed", "reverb", "nightcore", "cover", "demo", "unplugged", "mashup", "bootleg", "8d", "extended mix", "club mix"];
        private static readonly string[] CoverWords = ["cover", "remix", "karaoke", "tribute", "bootleg", "mashup", "rework", "flip", "nightcore", "instrumental"];
        private static readonly string[] CompilationWords = ["greatest hits", "best of", "the hits", "compilation", "collection", "anthology", "now that s what i call", "various artists", "essentials"];

        /// <summary>Lower case, accents and punctuation removed, spaces collapsed: "Beyoncé - Halo!" gives "beyonce halo".</summary>
        public static string Normalize(string text)
        {
            if (string.IsNullOrWhiteSpace(text)) return string.Empty;
            var sb = new StringBuilder(text.Length);
            foreach (char c in text.Replace("&", " and ").Normalize(NormalizationForm.FormD).ToLowerInvariant())
            {
                if (CharUnicodeInfo.GetUnicodeCategory(c) == UnicodeCategory.NonSpacingMark) continue;
                sb.Append(char.IsLetterOrDigit(c) ? c : ' ');
            }
            return string.Join(' ', sb.ToString().Split(' ', StringSplitOptions.RemoveEmptyEntries));
        }

        /// <summary>Edit-distance ratio of the normalised texts: 1 for equal, 0 for nothing in common.</summary>
        public static double Similarity(string a, string b)
        {
            a = Normalize(a); b = Normalize(b);
            if (a.Length == 0 || b.Length == 0) return a == b && a.Length > 0 ? 1 : 0;
            if (a == b) return 1;
            var prev = new int[b.Length + 1];
            var cur = new int[b.Length + 1];
            for (int j = 0; j <= b.Length; j++) prev[j] = j;
            for (int i = 1; i <= a.Length; i++)
            {
                cur[0] = i;
                for (int j = 1; j <= b.Length; j++)
                    cur[j] = Math.Min(Math.Min(cur[j - 1] + 1, prev[j] + 1), prev[j - 1] + (a[i - 1] == b[j - 1] ? 0 : 1));
                (prev, cur) = (cur, prev);
            }
            return 1.0 - (double)prev[b.Length] / Math.Max(a.Length, b.Length);
        }

        /// <summary>Shared words over all words of the two normalised texts.</summary>
        public static double JaccardSimilarity(string a, string b)
        {
            var x = Normalize(a).Split(' ', StringSplitOptions.RemoveEmptyEntries).ToHashSet();
            var y = Normalize(b).Split(' ', StringSplitOptions.RemoveEmptyEntries).ToHashSet();
            if (x.Count == 0 || y.Count == 0) return 0;
            return (double)x.Intersect(y).Count() / x.Union(y).Count();
        }

        /// <summary>
        /// Compares the core titles: bracketed parts ("(feat. X)", "[Remix]") and " - " suffixes
        /// ("- Remastered 2011") are left out; alternate versions are judged by IsAltVariant.
        /// </summary>
        public static double TitleSimilarity(string originalTitle, string candidateTitle)
        {
            string a = Normalize(CoreTitle(originalTitle)), b = Normalize(CoreTitle(candidateTitle));
            if (a.Length == 0 || b.Length == 0) return 0;
            if (a == b) return 1;
            return Math.Max(Similarity(a, b), JaccardSimilarity(a, b));
        }

        private static string CoreTitle(string title)
        {
            if (string.IsNullOrWhiteSpace(title)) return string.Empty;
            string t = Regex.Replace(title, @"\([^)]*\)|\[[^\]]*\]", " ");
            t = Regex.Replace(t, @"\s(feat|ft|featuring)\.?\s.*$", " ", RegexOptions.IgnoreCase);
            int dash = t.IndexOf(" - ", StringComparison.Ordinal);
            if (dash > 0) t = t[..dash];
            return string.IsNullOrWhiteSpace(t) ? title : t;
        }

        /// <summary>
        /// Share of artists matched, over the smaller of the two lists (a single uploader that is one
        /// of several artists counts as full overlap). 0 when either list is empty.
        /// </summary>
        public static double ArtistOverlap(List<string> candidates, List<string> expected)
        {
            var c = candidates?.Select(Normalize).Where(x => x.Length > 0).Distinct().ToList() ?? [];
            var e = expected?.Select(Normalize).Where(x => x.Length > 0).Distinct().ToList() ?? [];
            if (c.Count == 0 || e.Count == 0) return 0;
            int matched = e.Count(x => c.Any(y => SameArtist(x, y)));
            return Math.Min(1.0, (double)matched / Math.Min(c.Count, e.Count));
        }

        private static bool SameArtist(string a, string b)
        {
            string x = a.Replace(" ", ""), y = b.Replace(" ", "");
            if (x == y) return true;
            if (Math.Min(x.Length, y.Length) >= 3 && (x.Contains(y) || y.Contains(x))) return true;
            return Similarity(x, y) >= 0.85;
        }

        /// <summary>-0.15 when artists were expected and none matched; 0 otherwise.</summary>
        public static double ZeroArtistPenalty(double overlap, List<string> expectedArtists)
            => overlap <= 0 && expectedArtists != null && expectedArtists.Any(x => !string.IsNullOrWhiteSpace(x)) ? -0.15 : 0;

        /// <summary>1 within 3 s, then 0.85 / 0.60 / 0.30 within 8 / 15 / 25 s, else 0; 0.5 when either length is unknown.</summary>
        public static double DurationScore(int actualSeconds, int expectedSeconds)
        {
            if (actualSeconds <= 0 || expectedSeconds <= 0) return 0.5;
            int diff = Math.Abs(actualSeconds - expectedSeconds);
            return diff <= 3 ? 1.0 : diff <= 8 ? 0.85 : diff <= 15 ? 0.60 : diff <= 25 ? 0.30 : 0;
        }

        /// <summary>True when the candidate names a live/remix/acoustic/sped-up... version the original title does not.</summary>
        public static bool IsAltVariant(string candidateTitle, string originalTitle)
            => HasWordNotIn(candidateTitle, originalTitle, AltWords);

        /// <summary>True when the track names itself a cover, remix, karaoke... and the original title does not.</summary>
        public static bool IsCoverOrRemix(string trackTitle, string originalTitle, List<string> expectedArtists, string uploader)
            => HasWordNotIn(trackTitle, originalTitle, CoverWords);

        public static bool IsCoverOrRemix(string trackTitle, string originalTitle, List<string> candidateArtists, List<string> expectedArtists)
            => HasWordNotIn(trackTitle, originalTitle, CoverWords);

        private static bool HasWordNotIn(string candidate, string original, string[] words)
        {
            string c = " " + Normalize(candidate) + " ", o = " " + Normalize(original) + " ";
            return words.Any(w => c.Contains(" " + w + " ") && !o.Contains(" " + w + " "));
        }

        public static bool IsCompilationAlbum(string album, int? trackCount)
        {
            string a = " " + Normalize(album) + " ";
            return CompilationWords.Any(w => a.Contains(" " + w + " ")) || trackCount > 40;
        }

        /// <summary>+0.10 for the same album, +0.05 for a close name, else 0 (also when either is unknown).</summary>
        public static double AlbumScore(string candidateAlbum, string expectedAlbum)
        {
            string a = Normalize(candidateAlbum), b = Normalize(expectedAlbum);
            if (a.Length == 0 || b.Length == 0) return 0;
            if (a == b) return 0.10;
            return Similarity(a, b) >= 0.8 || a.Contains(b) || b.Contains(a) ? 0.05 : 0;
        }

        /// <summary>-0.05 for a compilation or live album, +0.03 for a single named like the track, else 0.</summary>
        public static double OriginalReleaseBonus(string album, string title)
        {
            if (string.IsNullOrWhiteSpace(album)) return 0;
            if (IsCompilationAlbum(album, null) || IsAltVariant(album, title)) return -0.05;
            return Normalize(CoreTitle(album)) == Normalize(CoreTitle(title)) ? 0.03 : 0;
        }

        /// <summary>+0.03 for a single or EP (by type or up to 6 tracks).</summary>
        public static double SingleOrEpBonus(string collectionType, int? trackCount)
        {
            string t = " " + Normalize(collectionType) + " ";
            return t.Contains(" single ") || t.Contains(" ep ") || trackCount is > 0 and <= 6 ? 0.03 : 0;
        }

        /// <summary>+0.05 for each search beyond the first that found the same track, at most +0.10.</summary>
        public static double AppearanceBoost(int appearances) => Math.Clamp(appearances - 1, 0, 2) * 0.05;
    }
}
