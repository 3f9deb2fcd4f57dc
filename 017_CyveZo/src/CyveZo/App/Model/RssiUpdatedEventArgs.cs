namespace CyveZo.App.Model
{
    using System;
    /// <summary>
    /// Carries one RSSI sample to listeners.
    /// </summary>
    public class RssiUpdatedEventArgs : EventArgs
    {
        public RssiUpdatedEventArgs(RSSIInfo rssiInfo)
        {
            RSSIInfo = rssiInfo;
        }

        public RSSIInfo RSSIInfo { get; }
    }
}
