using NAudio.Wave;
using System.Runtime.InteropServices;

namespace ELRIBEX.Components.Scripts
{
    /// <summary>
    /// The waveOut device list (winmm), which NAudio keeps in its unserved WinForms part: the count
    /// and each device's capabilities, for MP3Player's choice of output device.
    /// </summary>
    internal static class WaveOut
    {
        [DllImport("winmm.dll")]
        private static extern int waveOutGetNumDevs();

        [DllImport("winmm.dll", CharSet = CharSet.Auto)]
        private static extern int waveOutGetDevCaps(IntPtr deviceId, out WaveOutCapabilities caps, int size);

        public static int DeviceCount => waveOutGetNumDevs();

        public static WaveOutCapabilities GetCapabilities(int device)
        {
            int result = waveOutGetDevCaps((IntPtr)device, out var caps, Marshal.SizeOf<WaveOutCapabilities>());
            if (result != 0)
                throw new InvalidOperationException($"waveOutGetDevCaps failed ({result})");
            return caps;
        }
    }
}
