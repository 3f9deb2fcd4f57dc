using System;

namespace BLE
{
    /// <summary>
    /// A peer opened a channel on a PSM that this host published.
    /// </summary>
    public class L2CAPChannelAcceptedArgs : EventArgs
    {
        public L2CAPChannelAcceptedArgs(IBLEL2CAPChannel channel)
        {
            Channel = channel;
        }

        public IBLEL2CAPChannel Channel { get; }
    }
}
