/*
 * Event data that carries the latest RSSI information to subscribers.
 */
namespace Model
{
    using System;
    public class RSSIUpdatedEventArgs : EventArgs
    {
        public RSSIUpdatedEventArgs(RSSIInfo rssiInfo)
        {
            RSSIInfo = rssiInfo;
        }

        public RSSIInfo RSSIInfo { get; }
    }
}
