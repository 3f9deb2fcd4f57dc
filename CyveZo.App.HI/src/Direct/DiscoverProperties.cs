/*
 * Runs handle discovery: the call resets a wait event and clears the shared list, and the platform
 * reports handles through DiscoveredService and then signals DiscoveryEnded.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace BLE.HI.Direct
{
    public class DiscoverProperties : PlatformProperty
    {
        public async Task<List<PlatformHandle>> PerformPropertyDiscovery()
        {
            mre.Reset();
            handles.Clear();
            (platform as HandleBasedPlatform).Discover();
            await Task.Run(()=>
            {
                // Waits on the thread pool for up to 20 seconds; on timeout, the list is returned
                // with whatever arrived so far.
                mre.WaitOne(20000);
            });
            return handles;
        }

        ManualResetEvent mre = new ManualResetEvent(false);
        List<PlatformHandle> handles = new List<PlatformHandle>();

        internal void DiscoveredService(int handle, Guid uuid, int size, PlatformHandleOperation operations)
        {
            handles.Add(new PlatformHandle(handle, uuid, size, operations));
        }

        internal void DiscoveryEnded()
        {
            mre.Set();
        }
    }
}
