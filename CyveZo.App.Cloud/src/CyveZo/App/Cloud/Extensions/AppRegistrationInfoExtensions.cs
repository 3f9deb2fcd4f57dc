/*
 * Builds the cloud MobileDevice record from local device info under a caller-chosen ID. It copies
 * only device type, notification handles, OS version, manufacturer and model. Package, app
 * version, language, platform and notification-user fields, which ToMobileDeviceWithHI sets, are
 * left at their defaults.
 */
using CyveZo.App.Common.Logging;
using CyveZo.DeviceStorage;
using CyveZo.XPlatform.CloudAgentMobile.Models;
using CyveZo.XPlatform.CloudCommonData;
using CyveZo.XPlatform.CloudCommonData.Models;
using CyveZo.XPlatform.Helpers;
using Newtonsoft.Json;

namespace CyveZo.App.Cloud.Extensions
{
    static class AppRegistrationInfoExtensions
    {
        public static MobileDevice ToMobileDevice(this IDeviceInfo info, string id)
        {
            var result = new MobileDevice()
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

            return result;
        }
    }
}
