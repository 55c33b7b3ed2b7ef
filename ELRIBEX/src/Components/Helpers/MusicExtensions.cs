/*
 * Extension helpers on NewMusic for image URLs, on-disk cache paths and downloaded-file checks.
 * Image URLs come from CheckImage, which memoizes the small/large pair for each song Id in a
 * process-wide dictionary. The image checks build a file path under GetCachePath, whose folder
 * name comes from GetCacheId, and then test whether that file exists. GetCachePath creates the
 * folder as a side effect, so even a check leaves the directory on disk.
 */
using ELRIBEX.Components.Downloaders;
using ELRIBEX.Views.Windows.New.Page;
using System.Collections.Concurrent;
using System.IO;

namespace ELRIBEX.Components.Helpers;

public static class MusicExtensions
{
    /// <summary>
    /// Keyed by song Id; as a ConcurrentDictionary it can be read and written from concurrent
    /// calls.
    /// </summary>
    private static readonly ConcurrentDictionary<string, (string small, string large)> images = [];
    static (string small, string large) CheckImage(string? id, string imageUrl)
    {
        // An empty URL yields two empty strings and is never cached.
        if (string.IsNullOrEmpty(imageUrl))
        {
            return ("", "");
        }

        if (!string.IsNullOrEmpty(id))
        {
            // Once an Id is stored, its pair is returned even if a later call passes a different
            // imageUrl.
            if (images.TryGetValue(id, out (string? small, string? large) val))
            {
                return val;
            }
        }

        (string? small, string? large) val1 =
            ImageSizeConverter.GetImagePaths(imageUrl, 150, 300);

        // Items without an Id are recomputed on every call.
        if (!string.IsNullOrEmpty(id))
        {
            images[id] = val1;
        }

        return val1;
    }

    public static bool IsMusicDownloaded(
        this JadShazamAPI.Components.New.NewMusic? music,
        out FileInfo? info)
    {
        // Assigned up front so that the out parameter has a value on the exception path, where the
        // method returns false.
        info = null;

        try
        {
            return MusicDownloaderClient.IsAlreadyDownloaded(music, out info);
        }
        catch (Exception)
        {
            // ignored
        }

        return false;
    }

    public static bool IsSyncedLyricMusicDownloaded(
    this JadShazamAPI.Components.New.NewMusic? music, SyncedLyricsPage1.SyncedLyricProvider provider,
    out FileInfo? info)
    {
        info = null;

        // Spotify reads from the Spotify cache folder and every other provider uses the YouTube
        // folder; the existence check runs before music is touched.
        var folderPath = $"{(provider == SyncedLyricsPage1.SyncedLyricProvider.Spotify ? Files.MusicSpotifyCachePath : Files.MusicYoutubeCachePath)}\\";

        if (!Directory.Exists(folderPath))
            return false;

        try
        {
            // Matches any extension after the full name; a null music throws here, and the catch
            // turns that into false.
            var files = Directory.GetFiles(folderPath, $"{music.FullName}.*");

            if (files.Length > 0)
            {
                foreach (var file in files)
                {
                    // A match ending in .mp3 wins (the suffix test is case-sensitive); otherwise
                    // the first returned file is used, and GetFiles gives no ordering guarantee.
                    if (file.EndsWith(".mp3"))
                    {
                        info = new FileInfo(file);
                        return true;
                    }
                }

                info = new FileInfo(files.First());

                return true;
            }

        }
        catch (Exception)
        {
            // ignored
        }

        return false;
    }

    public static string GetLowQImageUrl(this JadShazamAPI.Components.New.NewMusic music)
    {
        if (music == null)
        {
            return string.Empty;
        }

        return CheckImage(music.Id, music.ImageUrl).small;
    }

    public static string GetHighQImageUrl(
        this JadShazamAPI.Components.New.NewMusic music)
    {
        if (music == null)
        {
            return string.Empty;
        }

        return CheckImage(music.Id, music.ImageUrl).large;
    }

    public static bool IsImageDownloaded(
        this JadShazamAPI.Components.New.NewMusic music,
        int size,
        out string path)
    {
        path = string.Empty;
        if (music == null)
        {
            return false;
        }

        var folderPath = GetCachePath(music);
        var filePath =
            URLImage.GetFileName(
                ImageSizeConverter.GetImageUrl(music, size));

        path = Path.Combine(folderPath, filePath);

        // path already holds the combined folder path at this point, so callers see that value
        // even when false is returned.
        if (string.IsNullOrEmpty(filePath))
        {
            return false;
        }

        return
            !string.IsNullOrEmpty(path) &&
            File.Exists(path);
    }

    public static bool IsHighQImageDownloaded(
        this JadShazamAPI.Components.New.NewMusic music,
        out string path)
    {
        path = string.Empty;
        if (music == null)
        {
            return false;
        }

        var folderPath = GetCachePath(music);
        var filePath =
            URLImage.GetFileName(
                music.GetHighQImageUrl());

        path = Path.Combine(folderPath, filePath);

        if (string.IsNullOrEmpty(filePath))
        {
            return false;
        }

        return
            !string.IsNullOrEmpty(path) &&
            File.Exists(path);
    }

    public static bool IsLowQImageDownloaded(
        this JadShazamAPI.Components.New.NewMusic music,
        out string path)
    {
        path = string.Empty;
        if (music == null)
        {
            return false;
        }

        var folderPath = GetCachePath(music);
        var filePath =
            URLImage.GetFileName(
                music.GetLowQImageUrl());

        path = Path.Combine(folderPath, filePath);

        if (string.IsNullOrEmpty(filePath))
        {
            return false;
        }

        return
            !string.IsNullOrEmpty(path) &&
            File.Exists(path);
    }

    public static string GetCachePath(
        this JadShazamAPI.Components.New.NewMusic music)
    {
        var folderPath = Files.CachePath + "\\" + music.GetCacheId() + "\\";
        if (!Directory.Exists(folderPath))
        {
            Directory.CreateDirectory(folderPath);
        }

        return folderPath;
    }

    public static string GetCacheId(
        this JadShazamAPI.Components.New.NewMusic music)

    {
        // Priority is ISRC, then ShazamId, then AppleId; a song with only an AppleId uses that,
        // and a song with none of them (or a null music) shares the "Unknown" folder.
        if (!string.IsNullOrEmpty(music?.ISRC))
        {
            return music.ISRC!;
        }

        if (!string.IsNullOrEmpty(music?.ShazamId))
        {
            return music.ShazamId!;
        }

        if (!string.IsNullOrEmpty(music?.AppleId))
        {
            return music.AppleId!;
        }

        return "Unknown";
    }
    private static ConcurrentDictionary<string, string> lyricChecks = [];

    public static bool IsCheckingLyrics(string id)
    {
        // True while id is a key in lyricChecks.
        return lyricChecks.ContainsKey(id);
    }

    public static async Task<bool> CheckLyricExistence(
        this JadShazamAPI.Components.New.NewMusic music,
        Action<string, JadShazamAPI.Components.New.NewMusic> setter)
    {
        return true;
    }
}
