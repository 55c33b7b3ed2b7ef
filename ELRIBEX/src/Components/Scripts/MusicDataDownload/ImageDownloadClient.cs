/*
 * Downloads a track's cover image at a requested size and its audio preview into the track's cache
 * folder. Both downloaders build a target path from the music's cache path and a file name taken
 * from the source URL. If a file is already at that path, its path is returned without any
 * download. Otherwise the base class's Download fetches the file, and the method returns the saved
 * file path, or an empty string on any failure.
 */
using ELRIBEX.Components.Downloaders;
using ELRIBEX.Components.Downloaders.Base;
using ELRIBEX.Components.Helpers;
using System.IO;
using System.Net.Http;

namespace ELRIBEX.Components.Scripts.MusicDataDownload
{
    public class ImageDownloadClient : MusicDownloaderBase
    {
        /// <summary>
        /// When no HttpClient is passed, each instance gets a new one.
        /// </summary>
        public ImageDownloadClient(JadShazamAPI.Components.New.NewMusic Music, HttpClient client = null) : base(Music, client ?? new HttpClient())
        {
        }

        /// <summary>
        /// The message is ignored; callers read the empty string as the failure signal.
        /// </summary>
        private static string Error(string error)
        {
            return string.Empty;
        }

        /// <summary>
        /// Downloads an image with the specified size - Async
        /// </summary>
        public async Task<string> DownloadImage(int imageSize,
            IProgress<double> progress = null,
            CancellationToken cancellationToken = default)
        {
            if (Music == null)
                return Error("Music is null");
            if (string.IsNullOrEmpty(Music.ImageUrl))
                return Error("Music Image Url is null");

            string musicFolder = Music.GetCachePath();
            // The source URL depends on the size, so each size maps to its own file name and cache
            // entry.
            string imgPath = ImageSizeConverter.GetImagePath(Music.ImageUrl, imageSize);
            string mfileName = URLImage.GetFileName(imgPath, out bool fromFakeImage);
            string fullPath = Path.Combine(musicFolder, mfileName);

            // Check if file already exists
            try
            {
                // The existence check is wrapped in a try, so a path that FileInfo rejects falls
                // through to the download attempt instead of throwing.
                FileInfo file = new(fullPath);
                if (file.Exists)
                {
                    return file.FullName;
                }
            }
            catch (Exception)
            {
                // Continue with download
            }

            // Download the image
            var result = await Download(new Components.Downloaders.Base.DownloadClient.DownloadRequest(imgPath, fullPath),
                progress, cancellationToken);

            // If the download fails, no file path is returned and the caller receives an empty
            // string.
            if (result.Success)
                return result.FilePath;
            return Error("Something went wrong");
        }
    }

    /// <summary>
    /// Same cache-then-download flow as ImageDownloadClient, applied to the preview audio URL.
    /// </summary>
    class PreviewDownloader : MusicDownloaderBase
    {
        public PreviewDownloader(JadShazamAPI.Components.New.NewMusic Music, HttpClient client = null) : base(Music, client ?? new HttpClient())
        {
        }

        public async Task<string> DownloadPreview(IProgress<double> progress = null, CancellationToken cancellationToken = default)
        {
            var music = Music;
            if (music == null)
                return string.Empty;

            if (string.IsNullOrEmpty(music.PreviewAudio))
                return string.Empty;

            // Unlike the image path, every exception here, including a cancelled download, is
            // caught and turned into an empty string.
            try
            {
                string musicFolder = music.GetCachePath();
                // The single-argument GetFileName overload is used here, with no size step, so one
                // preview file exists per track.
                string previewFileName = URLImage.GetFileName(music.PreviewAudio);
                string previewPath = Path.Combine(musicFolder, previewFileName);

                if (File.Exists(previewPath))
                {
                    return previewPath;
                }

                var result = await Download(new Components.Downloaders.Base.DownloadClient.DownloadRequest(music.PreviewAudio, previewPath), progress, cancellationToken);
                if (result.Success)
                    return result.FilePath;
                return string.Empty;
            }
            catch (Exception)
            {
            }

            return string.Empty;
        }
    }

}
