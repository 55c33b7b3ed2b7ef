// Stand-in for JadShazamAPI's NewDevice part: the selected desktop and microphone devices, found through NAudio's Core Audio API.
using GarmeTo;
using JadShazamAPI.Components.Enums;
using NAudio.CoreAudioApi;

namespace JadShazamAPI.NewDevice
{
    /// <summary>One kind of audio device and the endpoint id chosen for it; an empty id means the system default.</summary>
    public class Device
    {
        private string selectedDeviceId = "";

        public DeviceType Type { get; }

        /// <summary>Raised with the new id when the selection changes.</summary>
        public event Action<Device, string> OnSelectedDeviceChangedEvent;

        public Device(DeviceType type) => Type = type;

        public string SelectedDeviceId
        {
            get => selectedDeviceId;
            set
            {
                value ??= "";
                if (value == selectedDeviceId)
                    return;
                selectedDeviceId = value;
                OnSelectedDeviceChangedEvent?.Invoke(this, value);
            }
        }

        internal DataFlow Flow => Type == DeviceType.Desktop ? DataFlow.Render : DataFlow.Capture;
    }

    public static class NewDeviceManager
    {
        public static Device DesktopDevice { get; } = new(DeviceType.Desktop);
        public static Device MicrophoneDevice { get; } = new(DeviceType.Microphone);

        /// <summary>The device for a recognition source; null for a file or none.</summary>
        public static Device Device(DeviceType type) => type switch
        {
            DeviceType.Desktop => DesktopDevice,
            DeviceType.Microphone => MicrophoneDevice,
            _ => null,
        };

        /// <summary>Applies the ids saved in the settings (empty or null: the system default).</summary>
        public static void Load(string desktopDeviceId, string microphoneDeviceId)
        {
            DesktopDevice.SelectedDeviceId = desktopDeviceId;
            MicrophoneDevice.SelectedDeviceId = microphoneDeviceId;
        }
    }

    public static class NewDeviceUtils
    {
        /// <summary>
        /// The active endpoint with the selected id, or the default one for the device's direction; null when there
        /// is none, or off Windows where Core Audio does not exist.
        /// </summary>
        public static MMDevice GetMMDevice(Device device)
        {
            if (device == null || !OperatingSystem.IsWindows())
                return null;
            try
            {
                using var enumerator = new MMDeviceEnumerator();
                if (!string.IsNullOrEmpty(device.SelectedDeviceId))
                {
                    var chosen = enumerator.EnumerateAudioEndPoints(device.Flow, DeviceState.Active)
                        .FirstOrDefault(x => x.ID == device.SelectedDeviceId);
                    if (chosen != null)
                        return chosen;
                    Debugg.WriteLine($"Audio device {device.SelectedDeviceId} not found, using the default one");
                }
                return enumerator.HasDefaultAudioEndpoint(device.Flow, Role.Multimedia)
                    ? enumerator.GetDefaultAudioEndpoint(device.Flow, Role.Multimedia)
                    : null;
            }
            catch (Exception ex) when (ex is System.Runtime.InteropServices.COMException or InvalidCastException or PlatformNotSupportedException)
            {
                Debugg.WriteLine("Audio devices unavailable: " + ex.Message);
                return null;
            }
        }
    }
}
