/*
 * Callback receiving the UUID whose data changed and its new bytes.
 */
using System;
namespace BLE.HI
{
    public delegate void DataChanged(Guid uuid, byte[] newValue);
}
