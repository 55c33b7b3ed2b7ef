/*
 * Takes the last path segment of an absolute URL as a file name and reports whether that name has
 * no dot, meaning no extension.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;

namespace ELRIBEX.Components.Helpers
{
    public class URLImage
    {
        public static string GetFileName(string url)
        {
            return GetFileNameFromUrl(url, out _);
        }

        public static string GetFileName(string url, out bool addedSize)
        {
            addedSize = false;

            return GetFileNameFromUrl(url, out addedSize);
        }

        private static string GetFileNameFromUrl(string url, out bool addedSize)
        {
            addedSize = false;
            // Null or empty input returns an empty string; any other input must parse as an
            // absolute URI, or the Uri constructor throws.
            if (string.IsNullOrEmpty(url))
                return string.Empty;

            var uri = new Uri(url);
            string filenameTmp = Path.GetFileName(uri.LocalPath);
            if (string.IsNullOrEmpty(filenameTmp))
            {
                var lastIndex = url.LastIndexOf("/");
                filenameTmp = url.Substring(lastIndex + 1);
            }

            // "cover" sets addedSize to true and "cover.jpg" leaves it false; the name itself is
            // returned unchanged in both cases.
            if (!filenameTmp.Contains("."))
            {
                addedSize = true;
                return filenameTmp;
            }

            return filenameTmp;
        }

        private string ReplaceImageSize(string url, int newSize)
        {
            Regex regex = new Regex("/[0-9]+x[0-9]+");
            return regex.Replace(url, $"{newSize}x{newSize}");
        }
    }
}
