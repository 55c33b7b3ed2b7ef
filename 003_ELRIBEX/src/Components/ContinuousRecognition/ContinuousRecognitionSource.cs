using System;
using System.Threading.Tasks;
using GarmeTo;
using JadShazamAPI.Components.Enums;
using JadShazamAPI.Components.Other;
using JadShazamAPI.NewDevice;
using NAudio.CoreAudioApi;

namespace ELRIBEX.Components.ContinuousRecognition
{
    /// <summary>
    /// Where continuous recognition listens: its current peak level (0..1, null when there is no device,
    /// which counts as silence) and one recognition through the listener the service subscribes to.
    /// </summary>
    public interface IContinuousRecognitionSource : IDisposable
    {
        float? ReadPeak();
        Task ListenAsync(MusicListener listener);
    }

    /// <summary>
    /// The microphone or desktop device of the given type; a device id picks that endpoint instead of
    /// the one chosen in the settings. The endpoint is opened once and kept until Dispose.
    /// </summary>
    public sealed class DeviceRecognitionSource : IContinuousRecognitionSource
    {
        private readonly Device _device;
        private MMDevice _endpoint;

        public DeviceRecognitionSource(DeviceType deviceType, string deviceId = null)
        {
            _device = string.IsNullOrEmpty(deviceId)
                ? NewDeviceManager.Device(deviceType)
                : new Device(deviceType) { SelectedDeviceId = deviceId };
        }

        public float? ReadPeak()
        {
            try
            {
                _endpoint ??= NewDeviceUtils.GetMMDevice(_device);
                return _endpoint?.AudioMeterInformation.MasterPeakValue;
            }
            catch (Exception ex)
            {
                // The endpoint went away (unplugged, disabled): reopen it on the next reading.
                Debugg.WriteLine("Continuous recognition: peak meter failed: " + ex.Message);
                Dispose();
                return null;
            }
        }

        public Task ListenAsync(MusicListener listener) => listener.ListenAsync(_device);

        public void Dispose()
        {
            _endpoint?.Dispose();
            _endpoint = null;
        }
    }
}
