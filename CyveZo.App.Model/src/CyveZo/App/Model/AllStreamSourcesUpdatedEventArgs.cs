/*
 * Event data that hands subscribers the full, current set of stream sources at once, instead of a
 * single added source.
 */
using System;
using System.Collections.Generic;
using Model.Accessories;

namespace Model
{
    public class AllStreamSourcesUpdatedEventArgs : EventArgs
    {
        public AllStreamSourcesUpdatedEventArgs(IEnumerable<StreamSource> streamSources)
        {
            StreamSources = streamSources;
        }

        public IEnumerable<StreamSource> StreamSources { get; }
    }
}
