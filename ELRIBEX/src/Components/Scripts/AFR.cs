/*
 * Wraps a Media Foundation file reader so its playback time is derived from the byte position by
 * the shared time helper. Reading or setting the time, in seconds, milliseconds or as a TimeSpan,
 * goes through the same conversion.
 */
using NAudio.MediaFoundation;
using NAudio.Wave;

namespace ELRIBEX.Components.Scripts;

public class AFR : MediaFoundationReader
{
    public AFR(string fileName) : base(fileName)
    {
    }

    public double GetCurrentTime()
    {
        return AudioStreamTimeHelper.GetCurrentTimeMs(this);
    }

    public int GetCurrentTimeMs()
    {
        // Casting truncates toward zero, so 1234.9 ms reads as 1234.
        return (int)GetCurrentTime();
    }

    [Obsolete("Use GetCurrentTimeMs() instead. This method has a typo.")]
    public int GetCurrenTimeMs()
    {
        return GetCurrentTimeMs();
    }

    public void SetCurrentTimeSecond(double second)
    {
        SetCurrentTimeMs(second * 1000.0);
    }

    public void SetCurrentTimeMs(double millisecond)
    {
        AudioStreamTimeHelper.SetCurrentTimeMs(this, millisecond);
    }

    public override TimeSpan CurrentTime {
        get => TimeSpan.FromMilliseconds(GetCurrentTime());
        set => SetCurrentTimeSecond(value.TotalSeconds);
    }


}
