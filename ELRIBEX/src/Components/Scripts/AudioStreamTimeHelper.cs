/*
 * Converts between a wave stream's byte position and a time in milliseconds. A null stream or
 * format reads as 0 and ignores seeks.
 */
using NAudio.Wave;

namespace ELRIBEX.Components.Scripts;

internal static class AudioStreamTimeHelper
{
    public static double GetCurrentTimeMs(WaveStream? stream)
    {
        if (stream?.WaveFormat is null)
            return 0.0;

        // Bytes per frame is channels times bits divided by 8. For 16-bit stereo at 44100 Hz that
        // is 4, so position 176400 gives 44100 frames, which is 1000 ms.
        double num = stream.Position / (stream.WaveFormat.Channels * (double)stream.WaveFormat.BitsPerSample / 8.0) * 1000.0 / stream.WaveFormat.SampleRate;
        return num;
    }

    public static void SetCurrentTimeMs(WaveStream? stream, double millisecond)
    {
        if (stream?.WaveFormat is null)
            return;
            
        // One millisecond is added before converting. For example, 1000 ms becomes 1.001 s, and at
        // 176400 bytes per second the position becomes 176576.
        double num = (millisecond + 1.0) / 1000.0;
        double num2 = num * stream.WaveFormat.AverageBytesPerSecond;
        stream.Position = (long)num2;
    }
}
