/*
 * Plays one audio file, looping, on the output device matching the current desktop capture device.
 * It builds a file reader wrapped in a LoopStream and feeds it to a WaveOutEvent. Subclasses hook
 * in after setup through AfterInit and extend teardown through DisposePlayer. Most control calls
 * are no-ops before Init succeeds. A one-shot flag records when a seek has happened.
 */
using NAudio.CoreAudioApi;
using NAudio.Wave;
using JadShazamAPI.NewDevice;
using Debugg = GarmeTo.Debugg;

namespace ELRIBEX.Components.Scripts;

public class MP3Player : IDisposable
{
    protected WaveOutEvent? waveOut;

    protected LoopStream? audioFileReader;

    /// <summary>
    /// Reported as Stopped when there is no output device.
    /// </summary>
    public PlaybackState PlaybackState => waveOut?.PlaybackState ?? PlaybackState.Stopped;

    public WaveOutEvent? GetWaveOut()
    {
        return waveOut;
    }

    public bool IsInitComplete { get; protected set; }

    public MP3Player()
    {
    }

    /// <summary>
    /// Once a file is loaded, later calls return true without loading a new path. Volume is applied
    /// only after a successful setup.
    /// </summary>
    public virtual bool Init(string filePath, float volume)
    {
        try
        {
            if (IsInitComplete)
                return true;

            if (InitWaveOut(filePath))
            {
                Volume = volume;
                return true;
            }
        }
        catch (Exception ex)
        {
            Debugg.WriteLine("Error initializing MP3Player: " + ex.Message);
        }
        return false;
    }

    /// <summary>
    /// Uses a 0–100 scale over the device's 0–1 volume. Reading truncates, so 0.555 gives 55; it
    /// returns 0 with no device and -1 if the device throws. Setting divides by 100 and clamps, so
    /// 150 becomes full volume and -20 becomes silent.
    /// </summary>
    public float Volume
    {
        get
        {
            try
            {
                return waveOut is null ? 0 : (int)(waveOut.Volume * 100f);
            }
            catch (Exception ex)
            {
                Debugg.WriteLine("Error getting volume: " + ex.Message);
                return -1;
            }
        }
        set
        {
            try
            {
                if (waveOut is null)
                    return;
                    
                waveOut.Volume = Math.Clamp(value / 100f, 0f, 1f);
            }
            catch (Exception ex)
            {
                Debugg.WriteLine("Error setting volume: " + ex.Message);
            }
        }
    }

    /// <summary>
    /// Finds the waveOut device whose product name appears in the friendly name of the desktop
    /// device, and the first match wins. The StartsWith and Equals checks are both covered by
    /// Contains. A result of -1 is NAudio's default output device.
    /// </summary>
    protected static int GetWaveOutIndex()
    {
        MMDevice? device = NewDeviceUtils.GetMMDevice(NewDeviceManager.DesktopDevice);

        if (device is null)
            return -1;

        for (int i = 0; i < WaveOut.DeviceCount; i++)
        {
            var d = WaveOut.GetCapabilities(i);

            if (device.FriendlyName.StartsWith(d.ProductName, StringComparison.OrdinalIgnoreCase) ||
                device.FriendlyName.Contains(d.ProductName, StringComparison.OrdinalIgnoreCase) ||
                device.FriendlyName.Equals(d.ProductName, StringComparison.OrdinalIgnoreCase))
                return i;
        }

        return -1;
    }

    /// <summary>
    /// Builds the chain file reader to LoopStream to WaveOutEvent. It marks setup complete before
    /// calling AfterInit, so subclass hooks see a ready player.
    /// </summary>
    protected virtual bool InitWaveOut(string filePath)
    {
        try
        {
            waveOut = new WaveOutEvent() { DeviceNumber = GetWaveOutIndex() };

            audioFileReader = new LoopStream(new AFR(filePath))
            {
                EnableLooping = true
            };

            waveOut.Init(audioFileReader);

            IsInitComplete = true;

            AfterInit();

            return true;
        }
        catch (Exception ex)
        {
            Debugg.WriteLine("Error while initializing WaveOut: " + ex.Message);
        }

        return false;
    }

    protected virtual void AfterInit() { }

    public void Play()
    {
        try
        {
            waveOut?.Play();
        }
        catch (Exception ex)
        {
            Debugg.WriteLine("Error playing audio: " + ex.Message);
        }
    }

    /// <summary>
    /// Same as Play but lets device errors reach the caller.
    /// </summary>
    public void PlayNoCatch() {
        waveOut?.Play();
    }

    public void Stop()
    {
        waveOut?.Stop();
    }

    public void Pause()
    {
        waveOut?.Pause();
    }

    public void Unpause()
    {
        waveOut?.Play();
    }

    public double GetTotalSeconds()
    {
        // The LoopStream reports the source's length, so this is one pass of the file.
        return audioFileReader?.TotalTime.TotalSeconds ?? 0;
    }

    public bool IsDisposed { get; protected set; }

    /// <summary>
    /// Repeat calls do nothing after the first.
    /// </summary>
    public void Dispose()
    {
        if (IsDisposed)
            return;

        IsDisposed = true;

        DisposePlayer();
    }

    protected virtual void DisposePlayer()
    {
        waveOut?.Stop();
        waveOut?.Dispose();
        waveOut = null;

        audioFileReader?.Dispose();
        audioFileReader = null;
    }

    public TimeSpan GetCurrentTime()
    {
        return audioFileReader?.CurrentTime ?? TimeSpan.Zero;
    }

    /// <summary>
    /// Returns 0 whenever playback is stopped, even though the reader keeps its position.
    /// </summary>
    public int GetCurrentTimeMS()
    {
        if (PlaybackState == PlaybackState.Stopped)
            return 0;

        return audioFileReader?.GetCurrentTimeMs() ?? 0;
    }

    /// <summary>
    /// Seeks and then resumes playback if paused or stopped. It also sets the flag that GetIsJumped
    /// reports once.
    /// </summary>
    public void JumpToSecond(double second)
    {
        if (waveOut is null || audioFileReader is null)
            return;

        audioFileReader.SetCurrentTimeSecond(second);

        if (waveOut.PlaybackState != PlaybackState.Playing)
            Play();

        _jumped = true;
    }

    public void JumpToMs(int millisecond)
    {
        JumpToSecond(millisecond / 1000.0);
    }

    private bool _jumped;

    /// <summary>
    /// Reads and clears the jump flag. If a jump was pending and playback has since stopped, it
    /// starts again.
    /// </summary>
    public bool GetIsJumped()
    {
        var result = _jumped;
        _jumped = false;

        if (result && PlaybackState != PlaybackState.Playing)
            Play();

        return result;
    }
}
