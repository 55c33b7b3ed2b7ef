using System;
using System.Threading;
using System.Threading.Tasks;

namespace ELRIBEX.Components.Downloaders.Base
{
    /// <summary>
    /// One download operation. Progress is reported from 0 to 100, and states are reported as int
    /// codes. Cancel it through the token.
    /// </summary>
    public interface IMusicDownload
    {
        // The generic "Execute" method
        public Task<MusicDownloadResult> Download(
            IProgress<double>? progress = null, // For 0-100% updates
            IProgress<int>? stateReporter = null,      // For "Searching...", "Downloading...", etc.
            CancellationToken cancellationToken = default // To stop the operation
        );
    }
}
