/*
 * Runs a background loop that keeps listening on an audio device and recognizes the song playing,
 * raising events when the song changes. Start stops any running session, turns history saving off,
 * and launches RunAsync with a fresh cancellation token. Stop cancels that token and the listener,
 * restores history saving and resets the session state. Each pass of the loop first waits out a
 * track lock after a match, then enforces a minimum gap between attempts, checks that the device
 * peak level stays above a threshold, and applies a rolling limit of four requests per minute.
 * Only after these checks does it call RecognizeAsync, which waits up to 15 s for one of the
 * shared listener's three events to complete the pending attempt.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using JadShazamAPI;
using NAudio.CoreAudioApi;
using JadShazamAPI.Components.Enums;
using JadShazamAPI.Components.New;
using JadShazamAPI.Components.New.Saves;
using JadShazamAPI.Components.Other;
using JadShazamAPI.NewDevice;

namespace ELRIBEX.Components.ContinuousRecognition
{
    public sealed class ContinuousRecognitionService
    {
        private static ContinuousRecognitionService _instance;
        private CancellationTokenSource _cts;
        private bool _isRunning;

        private NewMusic _currentMusic;
        /// <summary>
        /// Time until which a matched song is held; while it lies in the future the loop only
        /// checks the volume once a second.
        /// </summary>
        private DateTime? _trackLockUntil;

        private DeviceType _deviceType;
        private string _deviceId;
        // One listener for the whole service; its three results complete the pending attempt.
        private readonly MusicListener _listener = new();

        private readonly object _recognitionLock = new();
        /// <summary>
        /// UTC times of recent requests, guarded by _rateLock; CanMakeRequest prunes entries older
        /// than one minute.
        /// </summary>
        private readonly List<DateTime> _requestTimes = new();

        private const int MAX_REQUESTS_PER_MIN = 4;

        private readonly object _rateLock = new();
        private DateTime? _lastAttempt;

        public static ContinuousRecognitionService Instance => _instance ??= new();

        /// <summary>
        /// Defaults: at least 15 s between attempts, a 90 s hold after a new song, a peak threshold
        /// of 0.10, and three level reads taken 100 ms apart.
        /// </summary>
        public int MinTimeBetweenAttemptsMs { get; set; } = 15_000;
        public int TrackLockDurationMs { get; set; } = 90_000;
        public double VolumeThreshold { get; set; } = 0.10;
        public int VolumeCheckIntervalMs { get; set; } = 100;
        public int VolumeCheckIterations { get; set; } = 3;
        /// <summary>The device Start() listens on when its caller names none.</summary>
        public DeviceType DeviceType { get; set; } = DeviceType.Desktop;
        public int MaxRequestsPerMinute => MAX_REQUESTS_PER_MIN;

        public event Action<NewMusic> OnMusicRecognized;
        public event Action<string> OnError;
        public event Action OnStopped;
        /// <summary>Raised when an attempt starts listening (after the volume and rate checks).</summary>
        public event Action OnRecognitionStarted;
        /// <summary>Raised when an attempt ends: true when it matched a song (new or the current one).</summary>
        public event Action<bool> OnRecognitionEnded;

        public bool IsRunning => _isRunning;
        public NewMusic CurrentMusic => _currentMusic;
        /// <summary>True while the last volume check before an attempt found the sound too quiet.</summary>
        public bool IsVolumeLow { get; private set; }
        /// <summary>UTC start of the last attempt of this session, null before the first.</summary>
        public DateTime? LastAttemptUtc => _lastAttempt;

        /// <summary>Requests made in the last 60 s (the rolling window the limit counts).</summary>
        public int RequestsInLastMinute
        {
            get
            {
                lock (_rateLock)
                {
                    var cutoff = DateTime.UtcNow.AddMinutes(-1);
                    // Counts without pruning, so reading this property never changes the list.
                    return _requestTimes.Count(t => t >= cutoff);
                }
            }
        }

        /// <summary>
        /// The listener events are subscribed once, here, and stay attached for the lifetime of the
        /// single instance.
        /// </summary>
        private ContinuousRecognitionService()
        {
            _listener.OnMusicFound += OnMusicFound;
            _listener.OnErrorOccurs += OnErrorOccurs;
            _listener.OnCancelled += OnCancelled;
        }

        /// <summary>Starts on the device chosen in the settings window (DeviceType).</summary>
        public void Start() => Start(DeviceType);

        public void Start(DeviceType deviceType, string deviceId = null)
        {
            // Stopping first restores the previous AllowSaving value before it is captured again;
            // otherwise a restart would save the already-disabled value and keep history saving
            // off after the next Stop.
            Stop();

            _deviceType = deviceType;
            _deviceId = deviceId;
            _previousHistoryState = HistorySaver.Instance.AllowSaving;
            HistorySaver.Instance.AllowSaving = false;
            _cts = new CancellationTokenSource();
            _isRunning = true;

            // The loop runs unawaited; errors inside it are caught per pass and reported through
            // OnError.
            _ = RunAsync(_cts.Token);
        }

        public void Stop()
        {
            // Returns early when nothing is running, so the saved history flag is not written back
            // a second time.
            if (!_isRunning)
                return;

            _isRunning = false;
            _cts?.Cancel();
            _cts?.Dispose();
            _cts = null;
            // Cancelling the listener ends any pending attempt through OnCancelled, which
            // completes its task with null.
            _listener.Cancel();
            HistorySaver.Instance.AllowSaving = _previousHistoryState;

            _currentMusic = null;
            _trackLockUntil = null;
            _lastAttempt = null;
            IsVolumeLow = false;

            // The request window and the in-progress flag are cleared so the next session starts
            // with its full quota and can listen at once.
            lock (_rateLock) _requestTimes.Clear();
            lock (_recognitionLock) _recognitionInProgress = false;

            OnStopped?.Invoke();
        }

        private async Task RunAsync(CancellationToken token)
        {
            while (!token.IsCancellationRequested && _isRunning)
            {
                try
                {
                    // While a song is held, audio going quiet releases it early through
                    // ClearCurrentTrack; otherwise the loop polls again after 1 s.
                    if (_trackLockUntil.HasValue && DateTime.UtcNow < _trackLockUntil.Value)
                    {
                        if (!await IsVolumeAboveThresholdAsync(token))
                            ClearCurrentTrack();

                        await Task.Delay(1000, token);
                        continue;
                    }

                    if (_lastAttempt.HasValue)
                    {
                        var elapsed = DateTime.UtcNow - _lastAttempt.Value;
                        // For example, with the 15 000 ms default and 6 s since the last attempt,
                        // remaining is 9000; the loop waits that long and then runs every check
                        // again.
                        var remaining = MinTimeBetweenAttemptsMs - (int)elapsed.TotalMilliseconds;
                        if (remaining > 0)
                        {
                            await Task.Delay(remaining, token);
                            continue;
                        }
                    }

                    // A missing device also counts as quiet. Each retry waits 500 ms on top of the
                    // level reads, and IsVolumeLow stays true until a check passes.
                    if (!await IsVolumeAboveThresholdAsync(token))
                    {
                        IsVolumeLow = true;
                        await Task.Delay(500, token);
                        continue;
                    }
                    IsVolumeLow = false;

                    // When four requests already fall within the last minute, the loop retries
                    // every second until the oldest one ages out.
                    if (!CanMakeRequest())
                    {
                        await Task.Delay(1000, token);
                        continue;
                    }

                    // The request is counted and the attempt time is set before listening, so
                    // attempts that fail or time out still use up quota and spacing.
                    RecordRequest();
                    _lastAttempt = DateTime.UtcNow;
                    OnRecognitionStarted?.Invoke();

                    var music = await RecognizeAsync(token);

                    if (music != null && !string.IsNullOrEmpty(music.Id))
                    {
                        // A match with the current song raises no OnMusicRecognized and does not
                        // renew the lock; a different song replaces it and starts a new lock.
                        if (_currentMusic == null || !_currentMusic.MatchesId(music.Id))
                        {
                            _currentMusic = music;
                            _trackLockUntil = DateTime.UtcNow.AddMilliseconds(TrackLockDurationMs);
                            OnMusicRecognized?.Invoke(music);
                        }
                    }
                    // Reports true for any match, including a repeat of the current song, and
                    // false for null or an empty Id.
                    OnRecognitionEnded?.Invoke(music != null && !string.IsNullOrEmpty(music.Id));
                }
                catch (OperationCanceledException)
                {
                    // Cancellation surfaces here from the delays or the volume check and ends the
                    // loop.
                    break;
                }
                catch (Exception ex)
                {
                    OnError?.Invoke(ex.Message);
                    // A cancellation during this pause is thrown from inside the catch block, so
                    // it is not caught by the handler above and ends RunAsync.
                    await Task.Delay(2000, token);
                }
            }
            // Stop has cleared _isRunning; clearing it here would stop a session started again meanwhile.
        }

        /// <summary>
        /// The completion source of the current attempt, replaced on each attempt; the listener
        /// handlers complete it with TrySetResult, so any later completion is ignored.
        /// </summary>
        private TaskCompletionSource<NewMusic> _recognitionTcs;
        private bool _recognitionInProgress;

        /// <summary>
        /// Returns null without listening when an attempt is already in progress, as tracked by the
        /// lock-guarded flag.
        /// </summary>
        private async Task<NewMusic?> RecognizeAsync(CancellationToken token)
        {
            lock (_recognitionLock)
            {
                if (_recognitionInProgress)
                    return null;
                _recognitionInProgress = true;
            }

            _recognitionTcs = new TaskCompletionSource<NewMusic?>();
            _ = ListenAsync();

            // A cancelled token completes this delay as cancelled, so WhenAny returns it and the
            // else branch cancels the listener in the same way as a timeout.
            var timeoutTask = Task.Delay(15000, token);
            var completedTask = await Task.WhenAny(
                _recognitionTcs.Task,
                timeoutTask
            );

            if (completedTask == _recognitionTcs.Task)
            {
                // The listener handler that completed the task has already cleared the in-progress
                // flag through EndRecognition.
                return await _recognitionTcs.Task;
            }
            else
            {
                // Timed out or stopped: the listener is cancelled so the next attempt can listen.
                _listener.Cancel();
                EndRecognition();
                return null;
            }
        }

        /// <summary>One recognition on the chosen device; the listener's events carry the result.</summary>
        private async Task ListenAsync()
        {
            try
            {
                // A listen of a session stopped just before is still ending: wait for it.
                while (_listener.IsListening)
                    await Task.Delay(20);
                // The device is resolved from _deviceType alone each time an attempt listens.
                await _listener.ListenAsync(NewDeviceManager.Device(_deviceType));
            }
            catch (Exception ex)
            {
                // An exception from listening takes the same path as a listener error: the flag is
                // cleared, OnError is raised and the attempt completes with null.
                OnErrorOccurs(this, new ErrorArgs { ErrorMessage = ex.Message });
            }
        }

        private void EndRecognition()
        {
            lock (_recognitionLock)
            {
                _recognitionInProgress = false;
            }
        }

        private void OnMusicFound(object s, MusicArgs e)
        {
            EndRecognition();
            // An error result completes the attempt with null, which the loop treats as no match.
            _recognitionTcs?.TrySetResult(e.IsError ? null : e.Music!);
        }

        private void OnErrorOccurs(object sender, ErrorArgs e)
        {
            EndRecognition();
            OnError?.Invoke(e.ErrorMessage);
            _recognitionTcs?.TrySetResult(null);
        }

        private void OnCancelled(object? sender, EventArgs e)
        {
            EndRecognition();
            _recognitionTcs?.TrySetResult(null);
        }


        /// <summary>
        /// Needs VolumeCheckIterations consecutive peaks at or above the threshold; with the
        /// defaults, three reads 100 ms apart are taken, and the first read below 0.10 returns
        /// false at once. A pass also waits after its last read, so a successful check takes about
        /// 300 ms.
        /// </summary>
        private async Task<bool> IsVolumeAboveThresholdAsync(CancellationToken token)
        {
            var device = NewDeviceUtils.GetMMDevice(
                 NewDeviceManager.Device(_deviceType)
            );

            if (device == null)
                return false;

            for (int i = 0; i < VolumeCheckIterations; i++)
            {
                if (token.IsCancellationRequested)
                    return false;

                float peak = device.AudioMeterInformation.MasterPeakValue;
                if (peak < VolumeThreshold)
                    return false;

                await Task.Delay(VolumeCheckIntervalMs, token);
            }

            return true;
        }

        private void ClearCurrentTrack()
        {
            _currentMusic = null;
            _trackLockUntil = null;
            // A null argument tells subscribers that no song is current any more.
            OnMusicRecognized?.Invoke(null!);
        }

        private bool CanMakeRequest()
        {
            lock (_rateLock)
            {
                var cutoff = DateTime.UtcNow.AddMinutes(-1);
                // For example, with requests at 0, 20, 40 and 50 s, a check at 55 s counts 4 and
                // refuses; at 61 s the first request has dropped out, leaving 3, so the request is
                // allowed.
                _requestTimes.RemoveAll(t => t < cutoff);
                return _requestTimes.Count < MAX_REQUESTS_PER_MIN;
            }
        }

        private void RecordRequest()
        {
            lock (_rateLock)
                _requestTimes.Add(DateTime.UtcNow);
        }

        /// <summary>
        /// The AllowSaving value captured by Start and written back by Stop.
        /// </summary>
        private bool _previousHistoryState;
    }
}
