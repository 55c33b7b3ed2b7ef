/*
 * Holds one shared view model that tracks the selected desktop output and microphone devices for
 * binding. The private constructor attaches one handler to both devices' selection-changed events
 * and then computes the starting state. The handler routes by comparing the sender with the
 * desktop device. Desktop changes recompute AudioIcon from the endpoint's form factor, and any
 * other sender recomputes IsMicrophoneEnabled. Both paths raise PropertyChanged so bound UI
 * refreshes.
 */
using System.ComponentModel;
using System.Windows.Controls;
using HugeIconsWPF;
using JadShazamAPI.NewDevice;
using NAudio.CoreAudioApi;

namespace ELRIBEX.Components
{
    public class DesktopAudioViewModal : INotifyPropertyChanged
    {

        private static DesktopAudioViewModal _instance;

        /// <summary>
        /// Created lazily on first access, and that first access runs the constructor and so hooks
        /// the device events.
        /// </summary>
        public static DesktopAudioViewModal Instance => _instance ??= new DesktopAudioViewModal();
        


        public event PropertyChangedEventHandler? PropertyChanged;

        protected void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string? propertyName = null) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));


        // Icons
        private const HugeIconSymbol HeadphoneIcon = HugeIconSymbol.HeadphonesIcon;
        private const HugeIconSymbol HeadsetIcon = HugeIconSymbol.HeadsetIcon;
        private const HugeIconSymbol SpeakerIcon = HugeIconSymbol.VolumeHighIcon;
        private const HugeIconSymbol MicIcon = HugeIconSymbol.Mic02Icon;





        public HugeIconSymbol AudioIcon { get; private set; } = SpeakerIcon;


        private DesktopAudioViewModal()
        {
            NewDeviceManager.DesktopDevice.OnSelectedDeviceChangedEvent += OnDeviceChanged;
            NewDeviceManager.MicrophoneDevice.OnSelectedDeviceChangedEvent += OnDeviceChanged;

            // Seeds both properties so they hold values before any selection change arrives.
            HandleMicrophoneChange();
            HandleDesktopDeviceChange();
        }

        private void OnDeviceChanged(Device device, string newDeviceId)
        {
            // Any device other than the desktop one falls through to the microphone path,
            // including a sender that matches neither.
            if (NewDeviceManager.DesktopDevice == device)
            {
                HandleDesktopDeviceChange();
                return;
            }
            HandleMicrophoneChange();
        }

        // Add a property to track if microphone is enabled
        public bool IsMicrophoneEnabled { get; set; }
        private void HandleMicrophoneChange()
        {
            var mmdevice = NewDeviceUtils.GetMMDevice(NewDeviceManager.MicrophoneDevice);
            // Enabled only means a system audio endpoint was resolved for the selected microphone,
            // and the notification is raised even when the value did not change.
            IsMicrophoneEnabled = mmdevice != null;
            NotifyPropertyChanged(nameof(IsMicrophoneEnabled));
        }

        public HugeIconSymbol GetSpecificIcon(MMDevice device)
        {
            // A missing device or a missing form-factor property both fall back to the headphone
            // icon.
            if (device == null)
            {
               return HeadphoneIcon;
            }

            var prop = device.Properties[PropertyKeys.PKEY_AudioEndpoint_FormFactor];
            if (prop == null)
            {
                return HeadphoneIcon;
            }

            // The form-factor property is read as an unsigned integer. For example, 3 yields the
            // headphones icon and 4 the microphone icon, while any value above 10 hits the default
            // speaker icon.
            var value = (uint)prop.Value;

            return value switch
            {
                0 => HugeIconSymbol.RemoteControlIcon, // RemoteNetworkDevice
                1 => HugeIconSymbol.VolumeHighIcon, // Speakers,
                2 => HugeIconSymbol.VolumeHighIcon, // LineLevel,
                3 => HugeIconSymbol.HeadphonesIcon, // Headphones,
                4 => MicIcon, // Microphone
                5 => HugeIconSymbol.HeadsetIcon, // Headset
                6 => HugeIconSymbol.HeadsetIcon, // Handset = "5d53372f-cfb0-11ce-adc1-08002b30f0ed" + 0x00000006,
                7 => HugeIconSymbol.VolumeHighIcon, // UnknownDigitalPassthrough
                8 => HugeIconSymbol.VolumeHighIcon, // SPDIF
                9 => HugeIconSymbol.VolumeHighIcon, // DigitalAudioDisplayDevice
                10 => HugeIconSymbol.VolumeHighIcon, // UnknownFormFactor
                _ => HugeIconSymbol.VolumeHighIcon // Default
            };
        }

        private void HandleDesktopDeviceChange()
        {
            var mmdevice = NewDeviceUtils.GetMMDevice(NewDeviceManager.DesktopDevice);

            var icon = GetSpecificIcon(mmdevice);
            // PropertyChanged is raised only when the resolved icon differs, so reselecting the
            // same kind of device causes no UI refresh.
            if (icon != AudioIcon)
            {
                AudioIcon = icon;
                NotifyPropertyChanged(nameof(AudioIcon));
            }
        }

        ~DesktopAudioViewModal()
        {
            NewDeviceManager.DesktopDevice.OnSelectedDeviceChangedEvent -= OnDeviceChanged;
            NewDeviceManager.MicrophoneDevice.OnSelectedDeviceChangedEvent -= OnDeviceChanged;
        }
    }
}
