// Stand-in for Mono.Android (not served): Android.Bluetooth.GattProperty, a characteristic's properties.
using System;

namespace Android.Bluetooth
{
    [Flags]
    public enum GattProperty
    {
        Read = 0x02,
        Write = 0x08,
        Notify = 0x10,
    }
}
