using System.IO;

namespace ELRIBEX.Components.Downloaders
{
    /// <summary>
    /// Finds an ffmpeg executable: the ELRIBEX_FFMPEG environment variable, then the app folder,
    /// then PATH. Nothing is downloaded; "" when none is found.
    /// </summary>
    public static class FfmpegLocator
    {
        public static Task<string> GetOrDownloadAsync() => Task.FromResult(Find());

        public static string Find()
        {
            string exe = OperatingSystem.IsWindows() ? "ffmpeg.exe" : "ffmpeg";
            var candidates = new List<string>();
            if (Environment.GetEnvironmentVariable("ELRIBEX_FFMPEG") is { Length: > 0 } configured)
                candidates.Add(configured);
            candidates.Add(Path.Combine(AppContext.BaseDirectory, exe));
            foreach (var dir in (Environment.GetEnvironmentVariable("PATH") ?? "").Split(Path.PathSeparator, StringSplitOptions.RemoveEmptyEntries))
                candidates.Add(Path.Combine(dir.Trim('"'), exe));

            string found = candidates.FirstOrDefault(File.Exists) ?? string.Empty;
            if (found.Length == 0)
                GarmeTo.Debugg.WriteLine("[FfmpegLocator] ffmpeg not found (set ELRIBEX_FFMPEG or add it to PATH)");
            return found;
        }
    }
}
