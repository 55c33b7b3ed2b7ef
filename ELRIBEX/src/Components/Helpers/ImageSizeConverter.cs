using JadShazamAPI.Components.New;
using System.Text.RegularExpressions;

namespace ELRIBEX.Components.Helpers
{
    /// <summary>
    /// Artwork URLs of the catalog carry their size as a "/{w}x{h}" segment; these give the URL of
    /// the same picture at another size.
    /// </summary>
    public static class ImageSizeConverter
    {
        private static readonly Regex SizeSegment = new("/[0-9]+x[0-9]+", RegexOptions.Compiled);

        public static string GetImagePath(string url, int size)
            => string.IsNullOrEmpty(url) ? url : SizeSegment.Replace(url, $"/{size}x{size}");

        public static (string small, string large) GetImagePaths(string url, int smallSize, int largeSize)
            => (GetImagePath(url, smallSize), GetImagePath(url, largeSize));

        public static string GetImageUrl(NewMusic music, int size) => GetImagePath(music?.ImageUrl, size);
    }
}
