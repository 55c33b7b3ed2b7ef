// Stands in for JadShazamAPI.MusicFinderNew: identifies a file or a few seconds of a device through the recognition service.
using GarmeTo;
using JadShazamAPI.Components.New;
using JadShazamAPI.NewDevice;
using JadShazamAPI.Recognition;
using NAudio.CoreAudioApi;
using NAudio.Wave;

namespace JadShazamAPI
{
    public enum AsyncBoolType
    {
        False,
        True,
        /// <summary>Done in the background after the result is returned.</summary>
        Background,
    }

    public class FileShazamSearchOptions(string filePath)
    {
        public string FilePath { get; } = filePath;
        /// <summary>Fetch the song's full details (NewMusic.FillInformationAsync) before or after returning.</summary>
        public AsyncBoolType FillInformation { get; set; } = AsyncBoolType.True;
        /// <summary>Kept for callers; the catalog has no streaming links to fill.</summary>
        public AsyncBoolType FillStreamingLinks { get; set; }
        /// <summary>Kept for callers; there is one matcher.</summary>
        public bool PreferNewMatcher { get; set; }
        /// <summary>Seconds of the file that are fingerprinted (from its start).</summary>
        public double MaxSeconds { get; set; } = 30;
    }

    public static class MusicFinderNew
    {
        public enum ShazamState { Idle, Listening, Decoding, Fingerprinting, Searching, Done }

        public enum ShazamError { None, NotFound, InternetError, DeviceNotFound, UnsupportedFile, Cancelled, Unknown }

        public abstract class ShazamProgressEvent : EventArgs { }
        public class StateChangeEvent(ShazamState state) : ShazamProgressEvent { public ShazamState ShazamState { get; } = state; }
        public class DeviceNameChangedEvent(string name) : ShazamProgressEvent { public string DeviceName { get; } = name; }
        public class DeviceIdChangedEvent(string id) : ShazamProgressEvent { public string DeviceId { get; } = id; }

        public class ShazamResult
        {
            public bool Success => Error == ShazamError.None && Track != null;
            public NewMusic Track { get; init; }
            public ShazamError Error { get; init; }
            public string ErrorMessage { get; init; }
            public bool IsInternetError => Error == ShazamError.InternetError;
            public bool IsFailedToFindTheSong => Error == ShazamError.NotFound;
            public bool IsDeviceNotFoundError => Error == ShazamError.DeviceNotFound;
        }

        /// <summary>Decodes the file (WAV anywhere, other formats through Media Foundation on Windows), fingerprints and asks the service.</summary>
        public static async Task<ShazamResult> FindMusicFromFileAsync(FileShazamSearchOptions options, CancellationToken cancellationToken, Action<ShazamProgressEvent> progress = null)
        {
            float[] samples;
            try
            {
                progress?.Invoke(new StateChangeEvent(ShazamState.Decoding));
                samples = await Task.Run(() => AudioDecoder.DecodeFile(options.FilePath, options.MaxSeconds), cancellationToken);
            }
            catch (Exception e) when (e is not OperationCanceledException)
            {
                return Fail(ShazamError.UnsupportedFile, e.Message);
            }
            var result = await FindMusicFromSamplesAsync(samples, cancellationToken, progress);
            if (result.Success && options.FillInformation != AsyncBoolType.False)
            {
                var fill = result.Track.FillInformationAsync();
                if (options.FillInformation == AsyncBoolType.True) await fill;
            }
            return result;
        }

        /// <summary>Records from the chosen microphone or desktop device (NewDeviceManager) and identifies it.</summary>
        public static Task<ShazamResult> FindMusicFromDeviceAsync(Device device, CancellationToken cancellationToken, Action<ShazamProgressEvent> progress = null, double seconds = 6)
            => FindMusicFromDeviceAsync(NewDeviceUtils.GetMMDevice(device), cancellationToken, progress, seconds);

        /// <summary>Records <paramref name="seconds"/> from the device (WASAPI; loopback for output devices) and identifies it. Windows only.</summary>
        public static async Task<ShazamResult> FindMusicFromDeviceAsync(MMDevice device, CancellationToken cancellationToken, Action<ShazamProgressEvent> progress = null, double seconds = 6)
        {
            if (device == null)
                return Fail(ShazamError.DeviceNotFound, Strings.DeviceNotFoundError);
            float[] samples;
            try
            {
                progress?.Invoke(new DeviceNameChangedEvent(device.FriendlyName));
                progress?.Invoke(new DeviceIdChangedEvent(device.ID));
                progress?.Invoke(new StateChangeEvent(ShazamState.Listening));
                samples = await RecordAsync(device, seconds, cancellationToken);
            }
            catch (OperationCanceledException)
            {
                return Fail(ShazamError.Cancelled, "Cancelled");
            }
            catch (Exception e)
            {
                return Fail(ShazamError.DeviceNotFound, e.Message);
            }
            return await FindMusicFromSamplesAsync(samples, cancellationToken, progress);
        }

        static async Task<float[]> RecordAsync(MMDevice device, double seconds, CancellationToken ct)
        {
            using WasapiCapture capture = device.DataFlow == DataFlow.Render ? new WasapiLoopbackCapture(device) : new WasapiCapture(device);
            var data = new MemoryStream();
            var stopped = new TaskCompletionSource();
            capture.DataAvailable += (_, e) => { lock (data) data.Write(e.Buffer, 0, e.BytesRecorded); };
            capture.RecordingStopped += (_, e) => { if (e.Exception != null) stopped.TrySetException(e.Exception); else stopped.TrySetResult(); };
            capture.StartRecording();
            try { await Task.Delay(TimeSpan.FromSeconds(seconds), ct); }
            finally { capture.StopRecording(); }
            await stopped.Task;
            lock (data) return AudioDecoder.FromBytes(data.GetBuffer(), (int)data.Length, capture.WaveFormat);
        }

        /// <summary>Mono samples at AudioFingerprint.SampleRate to a song: not found for silence or an unknown sound.</summary>
        public static async Task<ShazamResult> FindMusicFromSamplesAsync(float[] samples, CancellationToken cancellationToken, Action<ShazamProgressEvent> progress = null)
        {
            try
            {
                progress?.Invoke(new StateChangeEvent(ShazamState.Fingerprinting));
                var hashes = AudioFingerprint.Compute(samples);
                if (hashes.Count == 0)
                    return Fail(ShazamError.NotFound, "No sound to identify");
                progress?.Invoke(new StateChangeEvent(ShazamState.Searching));
                var res = await ShazamService.PostJsonAsync("/shazam/recognize", new { hashes = AudioFingerprint.Flatten(hashes) }, cancellationToken);
                progress?.Invoke(new StateChangeEvent(ShazamState.Done));
                if (res.Value<bool>("found") && ShazamService.ToMusic(res["song"] as Newtonsoft.Json.Linq.JObject) is { } music)
                {
                    music.FoundDate = DateTime.Now;
                    return new ShazamResult { Track = music };
                }
                return Fail(ShazamError.NotFound, "Song not found");
            }
            catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
            {
                return Fail(ShazamError.Cancelled, "Cancelled");
            }
            catch (Exception e) when (e is HttpRequestException or TaskCanceledException)
            {
                Debugg.WriteLine("Recognition service unreachable: " + e.Message);
                return Fail(ShazamError.InternetError, e.Message);
            }
        }

        static ShazamResult Fail(ShazamError error, string message) => new() { Error = error, ErrorMessage = message };
    }
}
