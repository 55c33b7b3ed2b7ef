// Stand-in for JadShazamAPI's DeviceType: where a recognition listens; the default means no device.
namespace JadShazamAPI.Components.Enums
{
    public enum DeviceType
    {
        None,
        File,
        Microphone,
        Desktop,
    }
}
