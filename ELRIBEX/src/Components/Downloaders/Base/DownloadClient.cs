/*
 * Base for classes that fetch a URL into a local file using one HttpClient, together with the
 * request and result types they pass around. Download hands the transfer to DownloadManager and
 * reports success only if that returns true and the file exists afterwards. Static helpers clean
 * file names and look for a finished earlier download in a folder.
 */
using GarmeTo;
using System.IO;
using System.Net.Http;
using System.Text.RegularExpressions;

namespace ELRIBEX.Components.Downloaders.Base
{
    public class DownloadClient : IDisposable
    {
        /// <summary>
        /// Disposed together with this object, including when it was passed in by the caller.
        /// </summary>
        protected readonly HttpClient _httpClient;

        public DownloadClient(HttpClient httpClient)
        {
            _httpClient = httpClient;
        }

        public DownloadClient() : this(DorrolixHttp.NewHttpClient())
        {

        }

        public virtual void Dispose()
        { 
            _httpClient?.Dispose();
        }


        protected async Task<DownloadResult> Download(DownloadRequest downloadRequest, IProgress<double> progress = null, CancellationToken cancellationToken = default)
        {

            // DownloadManager returns true at once when the target already exists, and may hand
            // back a transfer already running for the same path.
            var r = await DownloadManager.Download(_httpClient, downloadRequest.DownloadUrl, downloadRequest.FilePath, progress, cancellationToken);

            var existed = false;

            try
            {
               // The file is checked again on its own, so a true result without a file at the path
               // still counts as a failure; an error during the check counts as not existing.
               existed = new FileInfo(downloadRequest.FilePath).Exists; 
            }
            catch (Exception ex)
            {

            }

            return new DownloadResult()
            {
                Success = r && existed,
                FilePath = downloadRequest.FilePath,
            };
        }

        /// <summary>
        /// Replaces each run of characters not allowed in file names with a single underscore, so
        /// on Windows "a:?b" becomes "a_b".
        /// </summary>
        public static string MakeValidFileName(string name)
        {
            string invalidCharsPattern = string.Format("[{0}]+", Regex.Escape(new string(Path.GetInvalidFileNameChars())));

            return Regex.Replace(name, invalidCharsPattern, "_");
        }
        /// <summary>
        /// Looks for files called name plus any extension in the folder, skipping .tmp files; an
        /// .mp3 is returned as soon as one is found, otherwise the first other match the listing
        /// yields. Returns false with an empty path when the folder is missing, nothing matches, or
        /// listing throws.
        /// </summary>
        protected static bool CheckAlreadyExists(DirectoryInfo directory, string name, out string filePath)
        {
            filePath = string.Empty;

            if (!directory.Exists)
                return false;

            try
            {
                foreach (string file in Directory.EnumerateFiles(directory.FullName, name + ".*"))
                {
                    // A .tmp file is a download that never finished.
                    if (file.EndsWith(".tmp", StringComparison.OrdinalIgnoreCase))
                        continue;
                    // Prefer .mp3
                    if (file.EndsWith(".mp3", StringComparison.OrdinalIgnoreCase))
                    {
                        filePath = file;
                        return true;
                    }
                    // Keep first as fallback
                    if (string.IsNullOrEmpty(filePath))
                        filePath = file;
                }
                return !string.IsNullOrEmpty(filePath);

            }
            catch
            {
                return false;
            }
        }


        /// <summary>
        /// Shared base that gives requests and results a FilePath starting as an empty string
        /// rather than null.
        /// </summary>
        public class IFilePath
        {
            public string FilePath { get; set; } = string.Empty;
        }

        public class DownloadRequest : IFilePath
        {
            public string DownloadUrl { get; set; } = string.Empty;

            public DownloadRequest()
            {

            }

            /// <summary>
            /// Stores the path as given, then replaces it with its absolute form; if the path
            /// cannot be resolved the raw value is kept.
            /// </summary>
            public DownloadRequest(string url, string filePath)
            {
                FilePath = filePath;
                DownloadUrl = url;

                try
                {
                    FilePath = new FileInfo(filePath).FullName;
                }
                catch (Exception ex)
                {

                }
            }
        }

        public class DownloadResult : IFilePath
        {
            /// <summary>
            /// Success depends on the file really existing, so a path with no file gives a failed
            /// result that still carries that path.
            /// </summary>
            public static DownloadResult SuccessRes(string filePath)
            {
                return new DownloadResult()
                {
                    Success = !string.IsNullOrEmpty(filePath) && File.Exists(filePath),
                    FilePath = filePath,
                };
            }
            /// <summary>
            /// Leaves FilePath empty and records the message.
            /// </summary>
            public static DownloadResult Fail(string error)
            {
                return new DownloadResult()
                {
                    Success = false,
                    ErrorMessage = error
                };
            }

            public bool Success { get; set; }
            public bool IsCancelled { get; set; }
            public string ErrorMessage { get; set; } = string.Empty;
        }
    }
}
