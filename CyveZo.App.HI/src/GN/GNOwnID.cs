/*
 * Returns this device's own network id. IsCochlear is true only when the data is set and exactly
 * 20 bytes long.
 */
using System;

namespace BLE.HI.GN
{
    public class GNOwnID : NetworkIDProperty
    {
        public String GetOwnID()
        {
            return GetNetworkID();
        }

        public Boolean IsCochlear
        {
            get
            {
                return IsSet && Data.Length == 20;
            }
        }
    }
}
