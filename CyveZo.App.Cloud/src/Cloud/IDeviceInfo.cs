namespace Cloud
{
    /// <summary>
    /// Unknown is 0 so an unset value reads as unknown.
    /// </summary>
    public enum DeviceType
    {
        Unknown = 0,
        Tablet = 1,
        Phone  = 2,
        Desktop = 3,
        // The Android app registers the phone it runs on.
        Android = Phone
    };

    // The properties of a mobile device.
    public interface IDeviceInfo
    {
        string UniqueDeviceId { get; }

        DeviceType DeviceType { get; }

        string Model { get; }

        /// <summary>
        /// Settable because the push notification handle can be reissued and then sent again with
        /// UpdatePNSHandleAsync.
        /// </summary>
        string PNSHandle { get; set; }

        string OSVersion { get; }

        string Manufacturer { get; }

        string UILanguage { get; }

        string AppPackageName { get; }

        string AppVersion { get; }

        bool IsVOIPNotificationEnabled { get; }

        /// <summary>
        /// Only meaningful when IsVOIPNotificationEnabled is true.
        /// </summary>
        string VOIPPNSHandle { get; }
    }
}
