using JadShazamAPI;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using static JadShazamAPI.MusicFinderNew;

namespace ELRIBEX.Views.Pages
{
    /// <summary>
    /// The rules of batch file identification without WPF, shared by BatchFileIdentificationPage and
    /// BatchFileIdentificationWindow: which files join the list, the status tallies and progress, and
    /// the identification call. Statuses are the raw keys FileIdentificationItem.Status holds.
    /// </summary>
    public static class BatchFileIdentification
    {
        public const string Pending = "Pending", Processing = "Processing...", Success = "Success",
            Failed = "Failed", Error = "Error", Cancelled = "Cancelled";

        /// <summary>Files to add: a supported extension (any case, with or without the dot in the list) and
        /// not already listed nor repeated in the same drop.</summary>
        public static List<string> FilterNewFiles(IEnumerable<string> filePaths, IEnumerable<string> listed, IEnumerable<string> extensions)
        {
            var allowed = new HashSet<string>(extensions.Select(x => x.TrimStart('.').ToLowerInvariant()));
            var seen = new HashSet<string>(listed);
            return filePaths.Where(f => allowed.Contains(Path.GetExtension(f).TrimStart('.').ToLowerInvariant()) && seen.Add(f)).ToList();
        }

        /// <summary>A new run queues pending, failed and errored files; found and cancelled ones stay.</summary>
        public static bool IsQueued(string status) => status is Pending or Failed or Error;

        /// <summary>Finished in a run (counts toward the processed number).</summary>
        public static bool IsDone(string status) => status is Success or Failed or Error;

        public readonly record struct Counts(int Total, int Pending, int Processing, int Success, int Failed);

        /// <summary>The tallies the status line shows; cancelled files count as failed.</summary>
        public static Counts Count(IEnumerable<string> statuses)
        {
            var list = statuses.ToList();
            return new Counts(list.Count, list.Count(s => s == Pending), list.Count(s => s == Processing),
                list.Count(s => s == Success), list.Count(s => s is Failed or Error or Cancelled));
        }

        /// <summary>
        /// Run counters after removing files: files of the run (processing or done) leave the total, done
        /// ones also leave the processed count; neither goes below zero.
        /// </summary>
        public static (int Total, int Processed) AfterRemoval(int total, int processed, IEnumerable<string> removedStatuses)
        {
            var removed = removedStatuses.ToList();
            return (Math.Max(0, total - removed.Count(s => s == Processing || IsDone(s))),
                Math.Max(0, processed - removed.Count(IsDone)));
        }

        /// <summary>Percentage for the 0-100 progress bar; 0 before any run.</summary>
        public static double Progress(int processed, int total) => total > 0 ? processed * 100.0 / total : 0;

        /// <summary>What the batch asks for: the match only, no details or streaming links.</summary>
        public static FileShazamSearchOptions SearchOptions(string filePath) => new(filePath)
        {
            FillInformation = AsyncBoolType.False,
            FillStreamingLinks = AsyncBoolType.False,
            PreferNewMatcher = true
        };

        /// <summary>Identifies one file; a stop while it runs gives a cancelled result instead of an exception.</summary>
        public static async Task<ShazamResult> IdentifyAsync(string filePath, CancellationToken cancellationToken)
        {
            try
            {
                return await FindMusicFromFileAsync(SearchOptions(filePath), cancellationToken);
            }
            catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
            {
                return new ShazamResult { Error = ShazamError.Cancelled, ErrorMessage = "Cancelled" };
            }
        }
    }
}
