/*
 * Exposes the inherited string value through a passcode getter; it has no setter of its own.
 */
using System;

namespace BLE.HI.GN
{
    public class GNPasscode : StringProperty
    {
        public String GetPasscode()
        {
            return GetString();
        }

    }
}
