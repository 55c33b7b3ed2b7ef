/*
 * A single shared looping preview player built on MP3Player. The instance is recreated on access
 * once disposed. Decoded streams are cached by path in a static dictionary, and entries are
 * dropped whenever the player that owns them is torn down, so the next request loads afresh.
 * SetNewVibeAsync runs Init on the thread pool; an empty URL arriving during that load sets
 * StopRequested, which is acted on only after Init returns. Volume changes, including each step of
 * a Fade, raise PropertyChanged.
 */
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using ELRIBEX.Components.Animations;
using ELRIBEX.Components.Scripts;
using GarmeTo;
using NAudio.Wave;

namespace ELRIBEX.Components.Vibes;

public class VibePlayer : MP3Player, INotifyPropertyChanged
{
    public static VibePlayer Instance { get => GetInstance(); }

    private static VibePlayer GetInstance()
    {
        // A disposed instance is replaced, so callers never receive a player that has already been
        // torn down.
        if (_instance == null || _instance.IsDisposed)
            _instance = new VibePlayer();

        return _instance;
    }

    /// <summary>
    /// Shared by every instance and keyed by the path or URL passed in, so a PreLoad made earlier
    /// lets the later InitWaveOut skip loading.
    /// </summary>
    private static readonly ConcurrentDictionary<string, LoopStream> LoadedStreams = new();

    private static VibePlayer _instance;
    private string currentUrl;
    /// <summary>
    /// True while SetNewVibeAsync waits on Init, so an empty-URL call can request a stop.
    /// </summary>
    private bool _isSettingNewVibe;
    private bool _isInitializing;

    internal bool StopRequested { get; set; }
    private VibePlayer()
    {
        _instance = this;
    }

    public async Task<bool> SetNewVibeAsync(string url)
    {
        // A null or empty URL cannot be played; if a load is running, it is marked to be torn down
        // once it completes.
        if (string.IsNullOrEmpty(url))
        {
            if (_isSettingNewVibe)
                StopRequested = true;

            return false;
        }

        // currentUrl is set only by a successful InitWaveOut, so the current vibe is not reloaded.
        if (currentUrl != null && url == currentUrl)
            return true;

        _isSettingNewVibe = true;
        // Starts at volume 0, so the vibe stays silent until Volume is raised, for example by
        // Fade.
        bool value = await Task.Run(() => Init(url,0));

        // Checked after the await because the stop request can arrive while Init is running.
        if (StopRequested)
        {
            try
            {
                Stop();

                DisposePlayer();
            }
            catch (Exception e)
            {
                Debugg.WriteLine("Error stopping vibe player: " + e.Message);
            }
            StopRequested = false;
            // The torn-down stream is disposed, so it leaves the cache and asking for this URL
            // again loads it afresh.
            if (currentUrl != null)
                LoadedStreams.TryRemove(currentUrl, out _);
            // With no current URL, the next request, even for the same URL, loads again.
            currentUrl = null;
            _isSettingNewVibe = false;
            return false;
        }
        _isSettingNewVibe = false;
        return value;
    }

    FloatValueLerper _currentLerper;
    public void Fade(float from, float target, float seconds)
    {
        // Cancels any running fade so two fades do not compete over Volume.
        _currentLerper?.Cancel();
        _currentLerper = FloatValueLerper.New(from,target,seconds,
            value =>
            {
                try
                {
                    // Goes through this class's Volume, so each step raises PropertyChanged; a
                    // failing step is logged and the fade continues.
                    Volume = value;
                }
                catch(Exception e)
                {
                    Debugg.WriteLine("Error setting volume during fade: " + e.Message);
                }
            });
    }

    public void PreLoad(string filePath)
    {
        // Fire-and-forget: the loaded stream is used only through the cache, and a failure is only
        // logged by Load.
        Task.Run(() => Load(filePath));
    }

    public override bool Init(string filePath, float volume)
    {
        // A concurrent call returns false at once instead of waiting for the running one.
        if (_isInitializing)
            return false;

        _isInitializing = true;
        try
        {
            // Resets the retry counter so each Init gets one retry in InitWaveOut.
            _currentDepth = 0;
            if (InitWaveOut(filePath))
            {
                Volume = volume;
                return true;
            }
          
        }
        catch (Exception ex)
        {
            Debugg.WriteLine("Error initializing vibe player: " + ex.Message);
        }
        finally
        {
            _isInitializing = false;
        }
        return false;
    }

    LoopStream Load(string filePath)
    {
        try
        {
            var s = new LoopStream(new AFR(filePath))
            {
                EnableLooping = true
            };
            // Overwrites any entry already cached for this path.
            LoadedStreams[filePath] = s;

            return s;
        }
        catch (Exception e)
        {
            Debugg.WriteLine("Error loading audio stream: " + e.Message);
        }
        return null;
    }
    int _currentDepth = 0;
    protected override bool InitWaveOut(string filePath)
    {
        try
        {
            // Stops first, then drops the old URL's cache entry before disposing, because disposal
            // also disposes the cached reader.
            Stop();
            // Disposing the player disposes its reader, the cached stream of the old URL: drop it
            // from the cache so coming back to that vibe loads the preview again.
            if (currentUrl != null)
                LoadedStreams.TryRemove(currentUrl, out _);
            DisposePlayer();
            if (string.IsNullOrEmpty(filePath))
                return false;

            if (LoadedStreams.TryGetValue(filePath, out var loopStream))
            {
                audioFileReader = loopStream;
                // Set again on a reused stream, so it loops regardless of how it was left.
                audioFileReader.EnableLooping = true;
            }
            else
            {
                audioFileReader = Load(filePath);

                if (audioFileReader == null)
                    return false;
            }

            if (audioFileReader == null)
                return false;

            // The instance may have been disposed while the stream loaded; in that case it is not
            // initialized.
            if (IsDisposed)
                return false;

            // Recorded only on success, which is what the same-URL shortcut in SetNewVibeAsync
            // relies on.
            currentUrl = filePath;
            waveOut = new WaveOutEvent { DeviceNumber = GetWaveOutIndex() };
            waveOut.Stop();

            waveOut.Init(audioFileReader);

            IsInitComplete = true;
            AfterInit();
            return true;
        }
        catch (InvalidOperationException ioe)
        {
            // Allows one retry: the first failure moves the counter from 0 to 1 and reloads from
            // scratch, and a second moves it to 2 and gives up.
            _currentDepth++;
            if (_currentDepth > 1)
                return false;

            Debugg.WriteLine("Error while initializing WaveOut (retrying): " + ioe.Message);
            Stop();
            // Drops the cached stream for this path so the retry builds a fresh one instead of
            // reusing the one that failed.
            LoadedStreams.TryRemove(filePath, out _);
            DisposePlayer();
            return InitWaveOut(filePath);
        }
        catch (Exception ex)
        {
            Debugg.WriteLine("Error while initializing WaveOut: " + ex.Message);
        }
        return false;
    }


    #region OnPropertyChanged
    /// <summary>
    /// Hides the base event, so handlers attached through an MP3Player reference do not receive
    /// these notifications.
    /// </summary>
    public new event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Hides the base property, so the notification is raised only when Volume is set through a
    /// VibePlayer reference.
    /// </summary>
    public new float Volume
    {
        get => base.Volume;
        set
        {
            base.Volume = value;
            OnPropertyChanged();
        }
    }

    public bool IsPlaying => PlaybackState == PlaybackState.Playing;

    /// <summary>
    /// This class does not observe playback changes itself, so callers invoke this after playback
    /// starts or stops to update bindings.
    /// </summary>
    public void NotifyStateChanged()
    {
        OnPropertyChanged(nameof(IsPlaying));
        OnPropertyChanged(nameof(PlaybackState));
    }

    protected void OnPropertyChanged([CallerMemberName] string name = null)
        => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));

    #endregion
}
