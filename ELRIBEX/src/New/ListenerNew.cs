using GarmeTo;
using JadShazamAPI;
using JadShazamAPI.Components.Enums;
using JadShazamAPI.Components.New;
using JadShazamAPI.Components.New.Saves;
using JadShazamAPI.NewDevice;
using JadShazamAPI.Recognition;
using ELRIBEX.Components.Data;
using System.ComponentModel;
using System.IO;
using static JadShazamAPI.MusicFinderNew;

namespace ELRIBEX.New
{
    /// <summary>
    /// The app's one live listener: identifies a few seconds of the microphone or desktop audio,
    /// or a file, through JadShazamAPI's MusicFinderNew. A file already identified is answered from
    /// FileIdentificationCache and not sent again. A found song goes to the history (HistorySaver).
    /// Events are raised on the thread that called Listen (the UI thread in the app).
    /// </summary>
    public static partial class ListenerNew
    {
        public partial class MusicSearchEventArgs(DeviceType deviceType, string? filePath = null) : EventArgs
        {
            public DeviceType DeviceType { get; } = deviceType;
            public string? FilePath { get; } = filePath;
        }

        public class MusicSearchResultEventArgs : EventArgs
        {
            public enum State { Success, Error, Cancelled }

            public class ErrorInfo
            {
                public bool IsDeviceNotFoundError { get; init; }
                public bool IsInternetError { get; init; }
                public bool IsFailedToFindTheSong { get; init; }
                public string errorMessage { get; init; } = string.Empty;
            }

            public State state { get; init; }
            public NewMusic? Music { get; init; }
            public ErrorInfo error { get; init; } = new();
            public DeviceType DeviceType { get; init; }
            /// <summary>True when a file's song came from the cache instead of the service.</summary>
            public bool FromCache { get; init; }
        }

        /// <summary>Audio file extensions (lower case, no dot) that can be identified here.</summary>
        public static string[] supportedExtensions => AudioDecoder.SupportedExtensions;

        public static bool IsListening { get; private set; }

        /// <summary>Raised before a listen starts; setting Cancel stops it (OnListeningEnd then reports Cancelled).</summary>
        public static event EventHandler<CancelEventArgs>? OnBeforeListening;
        public static event EventHandler<MusicSearchEventArgs>? OnStartListening;
        public static event EventHandler<MusicSearchResultEventArgs>? OnListeningEnd;

        /// <summary>Asks for a file when Listen(DeviceType.File) is called; null or empty means none chosen.</summary>
        public static Func<string?>? FilePicker { get; set; }

        /// <summary>
        /// Runs the start of a listen on the UI thread (set by the WPF part), so that every event
        /// of it is raised there too; by default it runs in place.
        /// </summary>
        public static Action<Action> RunOnUI { get; set; } = action => action();

        private static DeviceType lastDeviceType = DeviceType.Microphone;
        private static string? lastFilePath;
        private static CancellationTokenSource? cancellation;
        private static readonly List<Action<ShazamProgressEvent>> shazamEvents = [];

        public static DeviceType GetLastSearchedDeviceType() => lastDeviceType;

        public static void RegisterShazamEvent(Action<ShazamProgressEvent> handler)
        {
            lock (shazamEvents)
                if (!shazamEvents.Contains(handler))
                    shazamEvents.Add(handler);
        }

        public static void UnregisterShazamEvent(Action<ShazamProgressEvent> handler)
        {
            lock (shazamEvents)
                shazamEvents.Remove(handler);
        }

        /// <summary>
        /// Listens on the microphone or desktop device chosen in the settings; File asks for a file
        /// (or listens again to the last file when no picker is set; no file chosen ends as
        /// Cancelled). None does nothing.
        /// </summary>
        public static void Listen(DeviceType deviceType) => RunOnUI(() =>
        {
            if (deviceType == DeviceType.File)
            {
                string? path = FilePicker != null ? FilePicker() : lastFilePath;
                if (!string.IsNullOrEmpty(path))
                    _ = ListenAsync(DeviceType.File, path);
                else if (!IsListening)
                    OnListeningEnd?.Invoke(null, Cancelled(DeviceType.File));
                return;
            }
            if (deviceType != default)
                _ = ListenAsync(deviceType, null);
        });

        public static void ListenFile(string filePath) => RunOnUI(() => _ = ListenAsync(DeviceType.File, filePath));

        /// <summary>
        /// Stops the running listen; it ends with State.Cancelled. With none running, the end is
        /// reported at once, so a page still waiting for a result is left.
        /// </summary>
        public static void Cancel()
        {
            if (cancellation != null)
                cancellation.Cancel();
            else if (!IsListening)
                OnListeningEnd?.Invoke(null, Cancelled(lastDeviceType));
        }

        /// <summary>
        /// One recognition from start to end with all events; returns what OnListeningEnd got, or
        /// null when a listen was already running.
        /// </summary>
        public static async Task<MusicSearchResultEventArgs?> ListenAsync(DeviceType deviceType, string? filePath)
        {
            if (IsListening)
            {
                Debugg.WriteLine("ListenerNew: already listening, ignored " + deviceType);
                return null;
            }
            IsListening = true;
            lastDeviceType = deviceType;
            if (deviceType == DeviceType.File)
                lastFilePath = filePath;
            using var cts = new CancellationTokenSource();
            cancellation = cts;
            MusicSearchResultEventArgs result;
            try
            {
                var before = new CancelEventArgs();
                OnBeforeListening?.Invoke(null, before);
                if (before.Cancel)
                    result = Cancelled(deviceType);
                else
                {
                    OnStartListening?.Invoke(null, new MusicSearchEventArgs(deviceType, filePath));
                    result = await RecognizeAsync(deviceType, filePath, cts.Token);
                }
            }
            catch (OperationCanceledException)
            {
                result = Cancelled(deviceType);
            }
            catch (Exception ex)
            {
                Debugg.WriteLine("ListenerNew: " + ex);
                result = new() { state = MusicSearchResultEventArgs.State.Error, DeviceType = deviceType, error = new() { errorMessage = ex.Message } };
            }
            finally
            {
                cancellation = null;
            }

            if (result.state == MusicSearchResultEventArgs.State.Success && result.Music != null)
                HistorySaver.Instance.Add(result.Music);
            // Not listening any more before the end handlers run: they may start the next listen.
            IsListening = false;
            OnListeningEnd?.Invoke(null, result);
            return result;
        }

        private static async Task<MusicSearchResultEventArgs> RecognizeAsync(DeviceType deviceType, string? filePath, CancellationToken ct)
        {
            ShazamResult found;
            if (deviceType == DeviceType.File)
            {
                if (string.IsNullOrWhiteSpace(filePath) || !File.Exists(filePath))
                    return Failed(deviceType, new ShazamResult { Error = ShazamError.UnsupportedFile, ErrorMessage = "File not found: " + filePath });
                if (FileIdentificationCache.TryGetCachedResult(filePath) is { } cached)
                {
                    Debugg.WriteLine("ListenerNew: file answered from the cache: " + filePath);
                    cached.FoundDate = DateTime.Now;
                    return new() { state = MusicSearchResultEventArgs.State.Success, Music = cached, DeviceType = deviceType, FromCache = true };
                }
                Progress(new DeviceNameChangedEvent(Path.GetFileName(filePath)));
                found = await FindMusicFromFileAsync(new FileShazamSearchOptions(filePath) { FillInformation = AsyncBoolType.True }, ct, Progress);
                if (found.Success)
                    FileIdentificationCache.SaveResult(filePath, found.Track);
            }
            else
                found = await FindMusicFromDeviceAsync(NewDeviceManager.Device(deviceType), ct, Progress);

            if (ct.IsCancellationRequested || found.Error == ShazamError.Cancelled)
                return Cancelled(deviceType);
            if (found.Success)
                return new() { state = MusicSearchResultEventArgs.State.Success, Music = found.Track, DeviceType = deviceType };
            return Failed(deviceType, found);
        }

        private static MusicSearchResultEventArgs Failed(DeviceType deviceType, ShazamResult found) => new()
        {
            state = MusicSearchResultEventArgs.State.Error,
            DeviceType = deviceType,
            error = new()
            {
                IsDeviceNotFoundError = found.IsDeviceNotFoundError,
                IsInternetError = found.IsInternetError,
                IsFailedToFindTheSong = found.IsFailedToFindTheSong,
                errorMessage = found.ErrorMessage ?? string.Empty,
            },
        };

        private static MusicSearchResultEventArgs Cancelled(DeviceType deviceType)
            => new() { state = MusicSearchResultEventArgs.State.Cancelled, DeviceType = deviceType };

        private static void Progress(ShazamProgressEvent e)
        {
            Action<ShazamProgressEvent>[] handlers;
            lock (shazamEvents)
                handlers = [.. shazamEvents];
            foreach (var handler in handlers)
            {
                try { handler(e); }
                catch (Exception ex) { Debugg.WriteLine("ListenerNew: progress handler failed: " + ex.Message); }
            }
        }
    }
}
