namespace CyveZo.App.Cloud
{
    public interface IDeviceInfo
    {
        /// <summary>
        /// Returns the unique device ID of the device
        /// </summary>
        string UniqueDeviceId { get; }

        /// <summary>
        /// Returns the device type
        /// </summary>
        DeviceType DeviceType { get; }

        /// <summary>
        /// Returns the device model
        /// </summary>
        string Model { get; }

        /// <summary>
        /// Returns the PNS Handle of the device
        /// </summary>
        string PNSHandle { get; set; }

        /// <summary>
        /// Returns the OS version of the device.
        /// </summary>
        string OSVersion { get; }

        /// <summary>
        /// Returns the device Manufacturer
        /// </summary>
        string Manufacturer { get; }

        /// <summary>
        /// Returns the UI language of the device
        /// </summary>
        string UILanguage { get; }

        /// <summary>
        /// Returns the app package name, iOS bundle identifier or Android package name, of the app.
        /// </summary>
        string AppPackageName { get; }

        /// <summary>
        /// Returns the app version
        /// </summary>
        string AppVersion { get; }

        /// <summary>
        /// Returns true if VOIP Notification is enabled on the device
        /// </summary>
        bool IsVOIPNotificationEnabled { get; }

        /// <summary>
        /// Returns the VOIP PNS Handle of the device. This is needed only for PushToTalk devices in iOS.
        /// </summary>
        string VOIPPNSHandle { get; }
    }
}
