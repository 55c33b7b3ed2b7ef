/*
 * Wraps a wave stream so reads keep running past its end by rewinding to the start. Length, format
 * and position pass straight through to the source. Time is reported and set through the shared
 * position-to-milliseconds helper.
 */
using NAudio.Wave;

namespace ELRIBEX.Components.Scripts;

public class LoopStream : WaveStream
{
    private readonly WaveStream sourceStream;

    public LoopStream(WaveStream sourceStream) {
        // A null source is rejected at once, since every member forwards to it.
        this.sourceStream = sourceStream ?? throw new ArgumentNullException("sourceStream");

        EnableLooping = true;
    }

    public bool EnableLooping { get; set; }

    public override WaveFormat WaveFormat {
        get { return sourceStream.WaveFormat; }
    }

    public override long Length {
        get { return sourceStream.Length; }
    }

    public override long Position {
        get { return sourceStream.Position; }
        set { sourceStream.Position = value; }
    }

    /// <summary>
    /// Keeps reading until the requested count is filled. On a zero-byte read the source is rewound
    /// and the loop continues. The result is less than count only when looping is off, the source
    /// yields nothing from position 0, or a read throws.
    /// </summary>
    public override int Read(byte[] buffer, int offset, int count)
    {
        int totalBytesRead = 0;

        while (totalBytesRead < count) {
            try {
                int bytesRead = sourceStream.Read(buffer, offset + totalBytesRead, count - totalBytesRead);
                if (bytesRead == 0) {
                    // If the source is already at 0 and still returns nothing, it is empty;
                    // without this check the loop would spin forever.
                    if (sourceStream.Position == 0 || !EnableLooping)
                        break;

                    // loop back to the beginning
                    sourceStream.Position = 0;
                }

                totalBytesRead += bytesRead;
            }
            catch (Exception) {
                // Any read error ends this call, returning the bytes gathered so far.
                break;
            }
        }

        return totalBytesRead;
    }

    /// <summary>
    /// Uses this stream's position and format, which are the source's, so time resets to zero after
    /// each loop.
    /// </summary>
    public double GetCurrentTime()
    {
        return AudioStreamTimeHelper.GetCurrentTimeMs(this);
    }

    public int GetCurrentTimeMs()
    {
        return (int)GetCurrentTime();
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
