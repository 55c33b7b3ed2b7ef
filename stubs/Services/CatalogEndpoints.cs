// Stands in for the catalog searches and audio files the SoundCloud/Spotify stand-ins need.
using Microsoft.AspNetCore.StaticFiles;

namespace Services
{
    public static class CatalogEndpoints
    {
        public static void MapCatalog(this WebApplication app, Catalog catalog)
        {
            app.MapGet("/catalog/search", (string q, int? limit) => catalog.Search(q, limit ?? 20));
            app.MapGet("/catalog/track/{id}", (string id) => catalog.Find(id) is { } s ? Results.Ok(s) : Results.NotFound());
            app.MapGet("/catalog/audio/{id}", (string id) =>
            {
                var song = catalog.Find(id);
                string path = song?.Audio == null ? null : Path.Combine(catalog.Folder, Path.GetFileName(song.Audio));
                if (path == null || !File.Exists(path)) return Results.NotFound();
                if (!new FileExtensionContentTypeProvider().TryGetContentType(path, out var type)) type = "application/octet-stream";
                return Results.File(path, type);
            });
        }
    }
}
