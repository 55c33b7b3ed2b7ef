/*
 * Result type for music downloads whose factories hide the base ones and return this type; as in
 * the base, success depends on the file existing.
 */
using System.IO;

namespace ELRIBEX.Components.Downloaders.Base
{
    [System.Diagnostics.DebuggerDisplay($"Success: {{{nameof(Success)}}} | IsCancelled: {{{nameof(IsCancelled)}}} | Message: {{{nameof(ErrorMessage)}}}")]
    public class MusicDownloadResult : DownloadClient.DownloadResult
    {
        public new static MusicDownloadResult SuccessRes(string filepath)
        {
            return new MusicDownloadResult()
            {
                FilePath = filepath,
                Success = !string.IsNullOrEmpty(filepath) && File.Exists(filepath)
            };
        }

        /// <summary>
        /// Success stays false and ErrorMessage stays empty, from the property defaults.
        /// </summary>
        public new static MusicDownloadResult Fail()
        {
            return new MusicDownloadResult();
        }

        public new static MusicDownloadResult Fail(string error)
        {
            return new MusicDownloadResult()
            {
                ErrorMessage = error
            };
        }
    }
}
