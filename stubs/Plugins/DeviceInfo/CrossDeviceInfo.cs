// Stand-in for Plugin.DeviceInfo v3 (not served): the platform the app runs on.
using Plugin.DeviceInfo.Abstractions;

namespace Plugin.DeviceInfo.Abstractions
{
    public enum Platform
    {
        Unknown,
        iOS,
        Android,
    }

    public interface IDeviceInfo
    {
        Platform Platform { get; }
    }
}

namespace Plugin.DeviceInfo
{
    /// <summary>
    /// The app is the Android app.
    /// </summary>
    public class DeviceInfoImplementation : IDeviceInfo
    {
        public Platform Platform => Platform.Android;
    }

    public static class CrossDeviceInfo
    {
        public static IDeviceInfo Current { get; } = new DeviceInfoImplementation();
    }
}
