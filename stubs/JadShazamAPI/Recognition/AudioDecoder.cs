// Stands in for the Shazam library's audio input: files and captured buffers to mono samples through NAudio.
using NAudio.Wave;

namespace JadShazamAPI.Recognition
{
    /// <summary>Decodes audio to mono floats at <see cref="AudioFingerprint.SampleRate"/>.</summary>
    public static class AudioDecoder
    {
        /// <summary>Extensions (lower case, no dot) this machine can decode: WAV everywhere, the rest through Media Foundation on Windows.</summary>
        public static string[] SupportedExtensions => OperatingSystem.IsWindows()
            ? ["wav", "mp3", "m4a", "aac", "wma", "flac", "mp4"]
            : ["wav"];

        public static float[] DecodeFile(string path, double maxSeconds = 0)
        {
            using WaveStream reader = Open(path);
            return ToMono(reader.ToSampleProvider(), maxSeconds);
        }

        static WaveStream Open(string path)
        {
            string ext = Path.GetExtension(path).TrimStart('.').ToLowerInvariant();
            if (ext == "wav") return new WaveFileReader(path);
            if (OperatingSystem.IsWindows()) return new MediaFoundationReader(path);
            throw new NotSupportedException("Cannot decode ." + ext + " on this system");
        }

        /// <summary>Raw bytes in a known format (e.g. a WASAPI capture) to mono.</summary>
        public static float[] FromBytes(byte[] data, int count, WaveFormat format)
            => ToMono(new RawSourceWaveStream(data, 0, count, format).ToSampleProvider(), 0);

        /// <summary>Mixes the channels down and resamples (box average when shrinking, linear otherwise).</summary>
        public static float[] ToMono(ISampleProvider src, double maxSeconds)
        {
            int ch = src.WaveFormat.Channels, rate = src.WaveFormat.SampleRate;
            long limit = maxSeconds > 0 ? (long)(maxSeconds * rate) : long.MaxValue;
            var mono = new List<float>();
            var buf = new float[4096 * ch];
            int n;
            while (mono.Count < limit && (n = src.Read(buf, 0, buf.Length)) > 0)
                for (int i = 0; i + ch <= n; i += ch)
                {
                    float s = 0;
                    for (int c = 0; c < ch; c++) s += buf[i + c];
                    mono.Add(s / ch);
                }
            return Resample(mono, rate);
        }

        static float[] Resample(List<float> x, int rate)
        {
            double r = (double)rate / AudioFingerprint.SampleRate;
            if (x.Count == 0) return [];
            var y = new float[(int)(x.Count / r)];
            for (int i = 0; i < y.Length; i++)
            {
                double p = i * r;
                if (r > 1)
                {
                    int a = (int)p, b = Math.Min(x.Count, Math.Max(a + 1, (int)(p + r)));
                    float s = 0;
                    for (int j = a; j < b; j++) s += x[j];
                    y[i] = s / (b - a);
                }
                else
                {
                    int a = (int)p, b = Math.Min(a + 1, x.Count - 1);
                    y[i] = (float)(x[a] + (x[b] - x[a]) * (p - a));
                }
            }
            return y;
        }
    }
}
