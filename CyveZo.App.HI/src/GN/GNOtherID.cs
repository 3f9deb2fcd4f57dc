/*
 * Returns the other device's network id. IsCochlear is true only when the data is set and exactly
 * 20 bytes long.
 */
using System;

namespace BLE.HI.GN
{
    public class GNOtherID : NetworkIDProperty
    {
        public String GetOtherID()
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
