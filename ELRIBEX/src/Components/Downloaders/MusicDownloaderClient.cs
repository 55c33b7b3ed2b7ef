/*
 * Runs one track's download as a fixed pipeline. Download picks a folder and a sanitized file name
 * and reuses a matching existing file; otherwise it asks the subclass for a URL and fetches it
 * through the base DownloadClient. It can then convert to mp3 with ffmpeg, write tags with TagLib
 * and report the length through OnMusicDuration. Subclasses supply the folder and URL and switch
 * steps with the WriteMetadata, ConvertToMp3 and FireMusicDuration flags. FileExtension is state
 * shared with subclasses: one may set it while finding the URL, and otherwise a HEAD request
 * resolves it. MultiProgressSim keeps the progress bar moving during steps that report no progress
 * of their own.
 */
using JadShazamAPI.Components.New;
using ELRIBEX.Components.Downloaders.Base;
using ELRIBEX.Components.Downloaders.Youtube;
using ELRIBEX.Components.Helpers;
using ELRIBEX.Components.Scripts;
using ELRIBEX.Views.Pages;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace ELRIBEX.Components.Downloaders
{
    public abstract class MusicDownloaderClient : MusicDownloaderBase, IMusicDownload
    {
        /// <summary>
        /// Receives the track length in milliseconds, or -1 when reading it fails. It is raised
        /// only while FireMusicDuration is true, and not at all when the file is missing.
        /// </summary>
        public event Action<int> OnMusicDuration;

        /// <summary>
        /// "music" means not yet known, so Download resolves it from the URL. Once set, the value
        /// stays for later Download calls on the same instance.
        /// </summary>
        protected string FileExtension { get; set; } = "music";
        /// <summary>
        /// Compared without a leading dot and in lower case. A match forces ffmpeg conversion even
        /// when ConvertToMp3 is false.
        /// </summary>
        private static readonly HashSet<string> VideoExtensions = new() { "mp4", "webm", "mkv", "avi", "mov" };

        /// <summary>
        /// A null client becomes a new HttpClient here, so the base class's one-argument
        /// constructor and its default client are not used.
        /// </summary>
        protected MusicDownloaderClient(NewMusic Music, HttpClient http = null) : base(Music, http ?? new HttpClient())
        {
        }

        public virtual bool FireMusicDuration => true;

        public virtual bool WriteMetadata => false;

        public virtual bool ConvertToMp3 => false;

        /// <summary>
        /// Looks only in the MP3 download folder, whatever folder a subclass's GetDownloadDirectory
        /// returns. It is true only when CheckAlreadyExists matches and the path exists on disk;
        /// info can still be set when the result is false.
        /// </summary>
        public static bool IsAlreadyDownloaded(NewMusic music, out FileInfo info)
        {
            info = null;
            if (music == null) return false;
            string name = MakeValidFileName(music.FullName);

            string path = Files.Mp3DownloadPath;
            if (string.IsNullOrEmpty(path)) return false;
            DirectoryInfo directory = new(path);
            if (!directory.Exists) return false;
            string f;
            bool result = CheckAlreadyExists(directory, name, out f);
            if (!string.IsNullOrEmpty(f))
                info = new FileInfo(f);

            return result && info != null && info.Exists;
        }

        /// <summary>
        /// Returns a failed result instead of throwing. Cancellation sets IsCancelled with message
        /// "cancel", and any other exception becomes "error_" plus its message. State values
        /// reported: 0 finding the link, 1 downloading, 2 converting, 3 tagging.
        /// </summary>
        public virtual async Task<MusicDownloadResult?> Download(
            IProgress<double> progress = null!,
            IProgress<int> stateReporter = null!,
            CancellationToken cancellationToken = default)
        {
            progress?.Report(0);
            // The simulated value climbs 0.65 every 140 ms toward each target given to To.
            MultiProgressSim progressSim = new(progress, 0.65);
            try
            {
                var music = Music;
                var result = new DownloadResult();
                if (music == null)
                {
                    return MusicDownloadResult.Fail("Music Not Found");
                }

                // The bar animates toward 20 while the folder and URL are found; Stop later snaps
                // it to 20.
                progressSim.To(20);
                stateReporter?.Report(0);

                // The same sanitized name is used for the existence check, the download path and
                // the mp3 output.
                string name = MakeValidFileName(music.FullName);
                DirectoryInfo directory = this.GetDownloadDirectory();

                if (directory == null || !directory.Exists)
                {
                    return MusicDownloadResult.Fail("Please select a path");
                }
                // An existing file skips the URL lookup. Tags are rewritten (when enabled) and the
                // duration is reported for the file as found.
                if (CheckAlreadyExists(directory, name, out var filePath))
                {
                    if (WriteMetadata)
                        await Task.Run(() => WriteMetadataToFile(filePath));
                    FireMusicDurationFunc(filePath);
                    return MusicDownloadResult.SuccessRes(filePath);
                }


                // A subclass may set FileExtension during this call, as the YouTube client does.
                string? videoUrl = await GetDownloadUrl(cancellationToken);
                if (string.IsNullOrEmpty(videoUrl))
                {
                    return MusicDownloadResult.Fail("Provider Download Url Not Found");
                }

                // Only when no extension is known yet: the content type from a HEAD request picks
                // one, with mp3 as the fallback.
                if (this.FileExtension == "music")
                    this.FileExtension = await GetFileExtensionFromUrl(_httpClient, videoUrl, cancellationToken);

                DownloadRequest download = new()
                {
                    FilePath = Path.Combine(directory.FullName, name + "." + this.FileExtension),
                    DownloadUrl = videoUrl,
                };

                // From here real download progress goes straight to progress. The simulation must
                // stop first, or both would report at once.
                progressSim.Stop();
                double max = progressSim.Value;
                stateReporter?.Report(1);

                // The last points are kept for the steps after the download: 10 for conversion
                // and 1 for tags, so the total never passes 100.
                double end = 100 - (ConvertToMp3 || IsVideo(FileExtension) ? 10 : 0) - (WriteMetadata ? 1 : 0);

                // Example: max 20, conversion and tags leave end 89, so multiplier is 0.69 and
                // download progress 0..100 maps onto 20..89.
                var multiplier = Math.Max(0, end - max) / 100;
                var adjustedProgress = new Progress<double>(value => progress?.Report(max + (value * multiplier)));

                // The returned FilePath becomes the input for conversion, tagging and the duration
                // read.
                result = await base.Download(
                    download,
                    adjustedProgress,
                    cancellationToken);

                // Jumps to the end of the download range, e.g. 20 + 100 × 0.69 = 89, so the next
                // To starts from there.
                progressSim.Set(max + (100 * multiplier));

                if (result.Success)
                {
                    if (ConvertToMp3 || IsVideo(FileExtension))
                    {
                        stateReporter?.Report(2);
                        // Example: from 89 the bar creeps 0.4 per tick toward 99 while ffmpeg
                        // runs; the real conversion time does not drive it.
                        progressSim.To(Math.Min(100, progressSim.Max + 10), 0.4);
                        // On any conversion failure the path is empty. The unconverted file is
                        // removed, or a later attempt would take it as already downloaded.
                        var converted = MusicDownloadResult.SuccessRes(await Task.Run(() => ConvertToMp3Task(result.FilePath, directory, name)));
                        if (!converted.Success)
                        {
                            try { if (result.FilePath != converted.FilePath) File.Delete(result.FilePath); } catch (Exception) { }
                            return MusicDownloadResult.Fail("convert_failed");
                        }
                        // From here result points at the mp3, so tags and duration use the
                        // converted file.
                        result = converted;
                    }
                }
                if (result.Success)
                {
                    if (WriteMetadata)
                    {
                        stateReporter?.Report(3);
                        // Tagging gets the last point, e.g. 99 to 100, at 0.1 per tick.
                        progressSim.To(Math.Min(100, progressSim.Max + 1), 0.1);
                        await Task.Run(() => WriteMetadataToFile(result.FilePath));
                    }
                    FireMusicDurationFunc(result.FilePath);
                    return MusicDownloadResult.SuccessRes(result.FilePath);
                }
                // A failed download keeps the base client's error message.
                return MusicDownloadResult.Fail(result.ErrorMessage);

            }
            catch (OperationCanceledException)
            {
                var res = MusicDownloadResult.Fail("cancel");
                res.IsCancelled = true;
                return res;
            }
            catch (Exception ex)
            {
                return MusicDownloadResult.Fail("error_" + ex.Message);
            }
            finally
            {
                // Runs on every exit, including early failures and the already-downloaded path, so
                // listeners always end at 100.
                progressSim.Set(100);
                progressSim.Stop();
            }
        }

        /// <summary>
        /// Accepts an extension with or without a dot, so it serves both FileExtension and
        /// Path.GetExtension output.
        /// </summary>
        private static bool IsVideo(string extension)
            => VideoExtensions.Contains(extension.TrimStart('.').ToLower());


        /// <summary>
        /// Fetches headers only. A failed status or a missing content type gives mp3, while a
        /// network exception reaches Download's catch.
        /// </summary>
        private async Task<string?> GetFileExtensionFromUrl(HttpClient client, string url, CancellationToken cancellationToken)
        {
            using var response = await client.SendAsync(
                new HttpRequestMessage(HttpMethod.Head, url),
                cancellationToken);

            if (response.IsSuccessStatusCode && response.Content.Headers.ContentType != null)
            {
                var mediaType = response.Content.Headers.ContentType.MediaType;
                return GetExtensionFromMimeType(mediaType);
            }

            return "mp3";
        }

        /// <summary>
        /// Only these audio types are recognised; anything else, including null, is named "mp3".
        /// </summary>
        protected static string GetExtensionFromMimeType(string? mimeType)
        {
            return mimeType switch
            {
                "audio/mpeg" => "mp3",
                "audio/mp4" => "m4a",
                "audio/aac" => "aac",
                "audio/wav" => "wav",
                "audio/ogg" => "ogg",
                "audio/flac" => "flac",
                _ => "mp3"
            };
        }

        /// <summary>
        /// Opens the file with AFR and passes its TotalTime in whole milliseconds; the int cast
        /// drops the fraction, e.g. 183456.9 becomes 183456.
        /// </summary>
        private void FireMusicDurationFunc(string filePath)
        {
            try
            {
                if (File.Exists(filePath))
                {
                    using var audioFileReader = new AFR(filePath);
                    FireMusicDurationFunc((int)audioFileReader.TotalTime.TotalMilliseconds);
                }
            }
            catch (Exception)
            {
                // A read failure is reported as -1 instead of being thrown.
                if (FireMusicDuration)
                    OnMusicDuration?.Invoke(-1);
            }
        }

        /// <summary>
        /// An exception from a handler leads to one more invocation with -1.
        /// </summary>
        protected void FireMusicDurationFunc(int durationInMs)
        {
            try
            {
                if (FireMusicDuration)
                    OnMusicDuration?.Invoke(durationInMs);
            }
            catch (Exception)
            {
                if (FireMusicDuration)
                    OnMusicDuration?.Invoke(-1);
            }
        }

        private async Task<string> ConvertToMp3Task(string filePath, DirectoryInfo directory, string name)
        {
            // The output sits beside the download under the same name with .mp3. If the download
            // already is that path, convertToMp3 returns it unchanged.
            string output = Path.Combine(directory.FullName, name + ".mp3");
            return await convertToMp3(filePath, output);
        }

        /// <summary>
        /// Returns the output path on success. It returns an empty string for empty arguments, no
        /// ffmpeg, a non-zero exit, a missing output or any exception.
        /// </summary>
        private static async Task<string> convertToMp3(string inputPath, string outputPath)
        {
            if (string.IsNullOrEmpty(inputPath) || string.IsNullOrEmpty(outputPath))
                return string.Empty;

            if (inputPath == outputPath)
                return outputPath;

            try
            {
                string ffmpegPath = await GetOrDownloadFfmpegAsync();
                if (string.IsNullOrEmpty(ffmpegPath))
                {
                    return string.Empty;
                }

                var processStart = new ProcessStartInfo
                {
                    FileName = ffmpegPath,
                    ArgumentList = { "-i", inputPath, "-y", outputPath },
                    CreateNoWindow = true,
                    UseShellExecute = false,
                    RedirectStandardError = true,
                    RedirectStandardOutput = true
                };

                using Process process = new()
                {
                    StartInfo = processStart
                };

                process.Start();

                // Both pipes are drained concurrently before waiting for exit, because a
                // redirected pipe that nobody reads can fill and stall ffmpeg.
                var errorTask = process.StandardError.ReadToEndAsync();
                var outputTask = process.StandardOutput.ReadToEndAsync();

                await process.WaitForExitAsync();

                await errorTask;
                await outputTask;

                if (process.ExitCode != 0)
                {
                    return string.Empty;
                }

                // After a successful conversion only video sources are deleted; an audio source
                // such as m4a stays beside the mp3.
                if (IsVideo(Path.GetExtension(inputPath)) && File.Exists(inputPath))
                {
                    try
                    {
                        File.Delete(inputPath);
                    }
                    catch { }
                }

                return File.Exists(outputPath) ? outputPath : string.Empty;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        private static Task<string> GetOrDownloadFfmpegAsync() =>
            FfmpegLocator.GetOrDownloadAsync();

        /// <summary>
        /// Each tag is set only when its source value is present, so other tags already in the file
        /// are kept. Every exception is swallowed, so the caller is never told if tagging failed.
        /// </summary>
        public static async Task WriteMetadataToFile(NewMusic music, string filePath)
        {
            if (string.IsNullOrEmpty(filePath) || !File.Exists(filePath) || music == null) return;

            try
            {
                using var tagFile = TagLib.File.Create(filePath);

                if (!string.IsNullOrWhiteSpace(music.Title))
                    tagFile.Tag.Title = music.Title;
                if (!music.Artists!.IsAllEmpty())
                    tagFile.Tag.Performers = [.. music.Artists!.GetNames()];
                if (!music.Album!.IsNameEmpty())
                    tagFile.Tag.Album = music.Album!.Name!;

                if (music.Genres != null && music.Genres.Length != 0)
                    tagFile.Tag.Genres = music.Genres;

                if (!string.IsNullOrWhiteSpace(music.ReleaseYear))
                {
                    // A plain number is used as is, and a date string gives its year, e.g.
                    // "2019-05-03" gives 2019. Text matching neither leaves Year unchanged.
                    if (int.TryParse(music.ReleaseYear, out int year))
                        tagFile.Tag.Year = Convert.ToUInt32(year);
                    else
                    if (DateTime.TryParse(music.ReleaseYear, out DateTime date))
                        tagFile.Tag.Year = Convert.ToUInt32(date.Year);
                }

                if (!string.IsNullOrWhiteSpace(music.ISRC))
                    tagFile.Tag.ISRC = music.ISRC;

                // Three image sources are tried in order, each only if the previous one gave no
                // path. Without any path the file gets no cover, but the other tags are still
                // saved.
                if (!string.IsNullOrWhiteSpace(music.ImageUrl))
                {
                    string imagePath = await MusicDataDownloader.DownloadMaxImage(music);

                    if (string.IsNullOrEmpty(imagePath))
                    {
                        imagePath = await Task.Run(() => MusicDataDownloader.DownloadUltraForMp3QImage(music));
                    }

                    if (string.IsNullOrEmpty(imagePath))
                        (_, imagePath) = await MusicDataDownloader.DownloadImages(music);

                    if (!string.IsNullOrEmpty(imagePath))
                    {
                        var pic = new TagLib.Picture(imagePath)
                        {
                            Type = TagLib.PictureType.FrontCover
                        };

                        // Replaces any pictures already in the file with the single front cover.
                        tagFile.Tag.Pictures = new TagLib.IPicture[] { pic };
                    }

                    try
                    {
                        // A cached image found by IsImageDownloaded is deleted, and a failed
                        // delete is ignored.
                        if (MusicExtensions.IsImageDownloaded(music, 3000, out string imgPath))
                            File.Delete(imgPath);
                    }
                    catch (Exception) { }
                }

                // Description and Comment get the same sentence, built from the title and the
                // combined artist names.
                string comment = $"I used MRA - Music Identifier - Music Discovery to discover {music.Title} by {music.Artists!.GetCombinedNames()}.";
                tagFile.Tag.Description = comment;
                tagFile.Tag.Comment = comment;
                // Changes reach the file only here, so an exception in any earlier step leaves the
                // file as it was.
                tagFile.Save();
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Instance shortcut that tags the file with this downloader's Music.
        /// </summary>
        private async Task WriteMetadataToFile(string filePath)
        {
            await WriteMetadataToFile(Music, filePath);
        }

        public abstract Task<bool> Test();
        /// <summary>
        /// Returning null, or a folder that doesn't exist, stops Download with "Please select a
        /// path".
        /// </summary>
        protected abstract DirectoryInfo GetDownloadDirectory();

        /// <summary>
        /// An empty or null URL stops Download with "Provider Download Url Not Found".
        /// </summary>
        protected abstract Task<string?> GetDownloadUrl(CancellationToken cancellationToken = default);
    }

    /// <summary>
    /// Simulates smooth progress. Each To starts a background loop that adds the increment every
    /// waitTime ms until it reaches the target, while Set and Stop jump straight to a value. To,
    /// Set and Stop each cancel the running loop's token, so only the newest loop keeps reporting.
    /// </summary>
    internal class MultiProgressSim
    {
        private readonly IProgress<double> _progress;
        private readonly int _waitTime;
        private double _increment;
        private double _current;
        private double _target;

        public double Value => _current;
        public double Max => _target;
        private CancellationTokenSource? _cts;
        /// <summary>
        /// Serializes ToAsync so that token swaps and target changes don't interleave; Stop and Set
        /// don't take it.
        /// </summary>
        private readonly SemaphoreSlim _lock = new(1, 1);

        public MultiProgressSim(IProgress<double>? progress, double increment, int waitTime = 140)
        {
            _progress = progress;
            _increment = increment;
            _waitTime = waitTime;
            _progress?.Report(0);
        }

        /// <summary>
        /// Reports the target rather than the value reached, e.g. at 12.35 of a target of 20 it
        /// reports 20.
        /// </summary>
        public void Stop()
        {
            _cts?.Cancel();
            _current = _target;
            _progress?.Report(_current);
        }

        /// <summary>
        /// Callers don't wait for ToAsync, and the stepping loop itself runs on the thread pool.
        /// </summary>
        public void To(double target, double? increment = null)
            => ToAsync(target, increment);
        public async Task ToAsync(double target, double? increment = null)
        {
            await _lock.WaitAsync();
            try
            {
                _cts?.Cancel();
                _cts = new CancellationTokenSource();
                // A new climb starts from the previous target, not from the point reached, so an
                // unfinished climb completes instantly.
                _current = _target;
                _target = target;
                if (increment.HasValue)
                    _increment = increment.Value;
                var token = _cts.Token;
                _ = Task.Run(() => RunAsync(token), token);
            }
            finally
            {
                _lock.Release();
            }
        }

        public void Set(double value)
        {
            _cts?.Cancel();
            _current = _target = value;
            _progress?.Report(_current);
        }

        /// <summary>
        /// Example: from 20 to 30 at 0.4 per 140 ms takes 25 reports, about 3.5 s. The last step is
        /// clamped to the target.
        /// </summary>
        private async Task RunAsync(CancellationToken token)
        {
            try
            {
                while (!token.IsCancellationRequested && _current < _target)
                {
                    _current = Math.Min(_current + _increment, _target);
                    _progress?.Report(_current);
                    await Task.Delay(_waitTime, token);
                }
            }
            catch (OperationCanceledException) { }
        }
    }
}
