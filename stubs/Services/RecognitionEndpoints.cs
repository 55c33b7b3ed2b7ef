// Stands in for the Shazam service (recognition, track lookup, related songs) and the iTunes/Apple Music lookups, from the catalog.
using JadShazamAPI.Recognition;

namespace Services
{
    public class RecognizeRequest
    {
        /// <summary>hash, frame, hash, frame, ... as made by AudioFingerprint.Flatten.</summary>
        public int[] Hashes { get; set; }
    }

    public static class RecognitionEndpoints
    {
        public static void MapRecognition(this WebApplication app, Catalog catalog)
        {
            app.MapPost("/shazam/recognize", (RecognizeRequest req) =>
            {
                if (req?.Hashes == null) return Results.BadRequest();
                var m = catalog.Index.Match(AudioFingerprint.Unflatten(req.Hashes));
                return m is { } hit
                    ? Results.Ok(new { found = true, score = hit.Score, offsetSeconds = hit.OffsetSeconds, song = catalog.Find(hit.Key) })
                    : Results.Ok(new { found = false });
            });
            app.MapGet("/shazam/track", (string id, string appleId, string isrc) =>
                catalog.FindAny(id, appleId, isrc) is { } s ? Results.Ok(s) : Results.NotFound());
            app.MapGet("/shazam/related/{id}", (string id, int? limit) =>
                catalog.Find(id) is { } s ? Results.Ok(catalog.Related(s, limit ?? 20)) : Results.NotFound());
            app.MapGet("/shazam/search", (string q, int? limit) => catalog.Search(q, limit ?? 20));

            // iTunes Search API "lookup" shape: ids may name songs (Apple id), albums or artists
            app.MapGet("/itunes/lookup", (HttpContext ctx, string id) =>
            {
                string audioBase = $"{ctx.Request.Scheme}://{ctx.Request.Host}/catalog/audio/";
                var results = new List<object>();
                foreach (var one in (id ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
                {
                    // previewUrl points at this service's own /catalog/audio/{id} file rather than
                    // an Apple preview clip, and stays null for a song with no audio file.
                    if (catalog.Songs.FirstOrDefault(s => s.AppleId == one) is { } t)
                        results.Add(new
                        {
                            wrapperType = "track", kind = "song", trackId = Num(t.AppleId), trackName = t.Title,
                            artistId = Num(t.ArtistIds.FirstOrDefault()), artistName = string.Join(", ", t.Artists),
                            collectionId = Num(t.AlbumId), collectionName = t.Album, artworkUrl100 = t.ImageUrl,
                            releaseDate = t.ReleaseDate, primaryGenreName = t.Genres.FirstOrDefault(), trackTimeMillis = t.DurationMs,
                            trackExplicitness = t.Explicit == true ? "explicit" : "notExplicit", isrc = t.Isrc,
                            previewUrl = t.Audio == null ? null : audioBase + t.Id,
                        });
                    else if (catalog.Songs.Where(s => s.AlbumId == one).ToList() is { Count: > 0 } album)
                        results.Add(new
                        {
                            wrapperType = "collection", collectionType = "Album", collectionId = Num(one), collectionName = album[0].Album,
                            artistId = Num(album[0].ArtistIds.FirstOrDefault()), artistName = album[0].Artists.FirstOrDefault(),
                            artworkUrl100 = album[0].ImageUrl, releaseDate = album.Min(s => s.ReleaseDate),
                            primaryGenreName = album[0].Genres.FirstOrDefault(), trackCount = album.Count,
                        });
                    else if (catalog.Songs.FirstOrDefault(s => s.ArtistIds.Contains(one)) is { } a)
                        results.Add(new
                        {
                            wrapperType = "artist", artistType = "Artist", artistId = Num(one),
                            artistName = a.Artists[a.ArtistIds.IndexOf(one)], primaryGenreName = a.Genres.FirstOrDefault(),
                        });
                }
                return Results.Ok(new { resultCount = results.Count, results });
            });

            // Apple Music API "songs by ISRC" shape
            app.MapGet("/apple/songs", (string isrc, string storefront) =>
            {
                var data = catalog.Songs.Where(s => !string.IsNullOrEmpty(isrc) && string.Equals(s.Isrc, isrc, StringComparison.OrdinalIgnoreCase))
                    .Select(s => new
                    {
                        id = s.AppleId ?? s.Id, type = "songs",
                        attributes = new
                        {
                            name = s.Title, artistName = string.Join(", ", s.Artists), albumName = s.Album, durationInMillis = s.DurationMs ?? 0,
                            isrc = s.Isrc, genreNames = s.Genres, releaseDate = s.ReleaseDate,
                            url = $"https://music.apple.com/{storefront ?? "us"}/song/{s.AppleId ?? s.Id}",
                        },
                    });
                return Results.Ok(new { data });
            });
        }

        /// <summary>
        /// iTunes lookup results carry numeric ids, but here an id that does not parse as a long is
        /// passed through unchanged, so a non-numeric catalog id comes out as a JSON string.
        /// </summary>
        static object Num(string id) => long.TryParse(id, out var n) ? n : id;
    }
}
