/*
 * Copies the fields of an IDeviceInfo into a MobileDevice, using the given id as DeviceID. Unlike
 * ToMobileDeviceWithHI, it fills in no package name, app version, platform, language, notification
 * user or hearing instruments, so those members keep their defaults.
 */
namespace Cloud.Extensions
{
    using CyveZo.XPlatform.CloudAgentMobile.Models;
    using Model;

    using CyveZo.XPlatform.CloudCommonData;
    using CyveZo.XPlatform.CloudCommonData.Models;
    using CyveZo.XPlatform.Helpers;

    internal static class AppRegistrationInfoExtensions
    {
        /// <summary>
        /// Converts the device info to mobile device.
        /// </summary>
        /// <param name="info">The device info.</param>
        /// <param name="id">The device id.</param>
        /// <returns>The converted model.</returns>
        public static MobileDevice ToMobileDevice(this IDeviceInfo info, string id)
        {
            return new MobileDevice
            {
                DeviceType = info.DeviceType.ToString(),
                PNSHandle = info.PNSHandle,
                OSVersion = info.OSVersion,
                DeviceID = id,
                Manufacturer = info.Manufacturer,
                Model = info.Model,
                IsVOIPNotificationEnabled = info.IsVOIPNotificationEnabled,
                VOIPPNSHandle = info.VOIPPNSHandle,
            };
        }
    }
}
