// Stands in for the Shazam library's event-style listener (MusicArgs/ErrorArgs handlers of ContinuousRecognitionService).
using JadShazamAPI.Components.New;
using JadShazamAPI.NewDevice;
using NAudio.CoreAudioApi;
using static JadShazamAPI.MusicFinderNew;

namespace JadShazamAPI.Components.Other
{
    public class MusicArgs : EventArgs
    {
        public bool IsError { get; init; }
        public NewMusic Music { get; init; }
    }

    public class ErrorArgs : EventArgs
    {
        public string ErrorMessage { get; init; }
        public ShazamError Error { get; init; }
        public bool IsInternetError => Error == ShazamError.InternetError;
    }

    /// <summary>
    /// One recognition at a time on a device or a file, reported through events: a song (OnMusicFound), "not found"
    /// (OnMusicFound with IsError), a failure (OnErrorOccurs) or a cancel (OnCancelled).
    /// </summary>
    public class MusicListener
    {
        CancellationTokenSource cts;

        public event EventHandler<MusicArgs> OnMusicFound;
        public event EventHandler<ErrorArgs> OnErrorOccurs;
        public event EventHandler OnCancelled;
        public event Action<ShazamProgressEvent> OnProgress;

        public bool IsListening => cts != null;

        public Task ListenAsync(Device device, double seconds = 6) =>
            Run(ct => FindMusicFromDeviceAsync(device, ct, Progress, seconds));

        public Task ListenAsync(MMDevice device, double seconds = 6) =>
            Run(ct => FindMusicFromDeviceAsync(device, ct, Progress, seconds));

        public Task ListenFileAsync(string path) =>
            Run(ct => FindMusicFromFileAsync(new FileShazamSearchOptions(path), ct, Progress));

        public void Cancel() => cts?.Cancel();

        void Progress(ShazamProgressEvent e) => OnProgress?.Invoke(e);

        async Task Run(Func<CancellationToken, Task<ShazamResult>> find)
        {
            var mine = new CancellationTokenSource();
            if (Interlocked.CompareExchange(ref cts, mine, null) != null)
                throw new InvalidOperationException("Already listening");
            ShazamResult r;
            try { r = await find(mine.Token); }
            finally { cts = null; }
            if (r.Error == ShazamError.Cancelled)
                OnCancelled?.Invoke(this, EventArgs.Empty);
            else if (r.Success || r.IsFailedToFindTheSong)
                OnMusicFound?.Invoke(this, new MusicArgs { IsError = !r.Success, Music = r.Track });
            else
                OnErrorOccurs?.Invoke(this, new ErrorArgs { ErrorMessage = r.ErrorMessage, Error = r.Error });
        }
    }
}
