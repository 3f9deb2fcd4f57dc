// Stand-in for Mono.Android (not served): Android.Bluetooth.GattProperty, a characteristic's properties.
using System;

namespace Android.Bluetooth
{
    [Flags]
    public enum GattProperty
    {
        Notify = 0x10,
    }
}
