/*
 * Event data that reports a single stream source added, as opposed to the full-list update.
 */
using System;
using Model.Accessories;

namespace Model
{
    public class StreamSourceAddedEventArgs : EventArgs
    {
        public StreamSource StreamSource { get; }

        public StreamSourceAddedEventArgs(StreamSource streamSource)
        {
            StreamSource = streamSource;
        }
    }
}
