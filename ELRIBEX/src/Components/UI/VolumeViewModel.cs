using ELRIBEX.New;
using GarmeTo;
using JadShazamAPI.Components.Enums;
using JadShazamAPI.NewDevice;
using NAudio.CoreAudioApi;
using System.ComponentModel;
using System.Windows.Threading;

namespace ELRIBEX.Components.UI
{
    /// <summary>
    /// The level (0-1) of the device being listened to, for the listening visual. It polls the
    /// peak meter of the last searched device (microphone or desktop) while started; a file has
    /// no device, so the level stays 0. Stop and Dispose release the device; Start takes it again.
    /// </summary>
    public sealed class VolumeViewModel : INotifyPropertyChanged, IDisposable
    {
        public static VolumeViewModel Instance { get; } = new();

        public event PropertyChangedEventHandler? PropertyChanged;

        private DispatcherTimer? timer;
        private MMDevice? device;
        private double volume;

        private VolumeViewModel() { }

        public double Volume
        {
            get => volume;
            private set
            {
                if (Math.Abs(volume - value) < 0.001)
                    return;
                volume = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Volume)));
            }
        }

        /// <summary>Starts (or restarts on the current device) the polling; call it on the UI thread.</summary>
        public void Start()
        {
            ReleaseDevice();
            DeviceType type = ListenerNew.GetLastSearchedDeviceType();
            try
            {
                if (type is DeviceType.Microphone or DeviceType.Desktop)
                    device = NewDeviceUtils.GetMMDevice(NewDeviceManager.Device(type));
            }
            catch (Exception ex)
            {
                Debugg.WriteLine("VolumeViewModel: no device: " + ex.Message);
            }
            if (timer == null)
            {
                timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(33) };
                timer.Tick += (_, _) => Volume = ReadPeak();
            }
            timer.Start();
        }

        public void Stop()
        {
            timer?.Stop();
            Volume = 0;
        }

        public void Dispose()
        {
            Stop();
            ReleaseDevice();
        }

        private double ReadPeak()
        {
            try
            {
                return device == null ? 0 : Math.Clamp(device.AudioMeterInformation.MasterPeakValue, 0, 1);
            }
            catch (Exception)
            {
                // The device went away; the level stays at silence.
                ReleaseDevice();
                return 0;
            }
        }

        private void ReleaseDevice()
        {
            device?.Dispose();
            device = null;
        }
    }
}
