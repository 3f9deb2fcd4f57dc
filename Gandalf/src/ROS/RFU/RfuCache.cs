/*
 * Keeps RfuFlow items in a JSON file, matching items by Id. The demo subclass uses its own file.
 */
using Gandalf.Classes;
using System.Collections.Generic;
using System.Linq;

namespace Gandalf.ROS.RFU
{
    public class RfuCache : AbstractItemCache<RfuFlow>
    {
        private const string LocalDataFileName = @"RfuItemCache.json";

        public RfuCache() : this(LocalDataFileName)
        {
            
        }

        public RfuCache(string filename) : base(filename)
        {
            // Items are loaded from the file as soon as the cache is built.
            Items = Load();
        }

        /// <summary>
        /// Flows whose installation began, used to find interrupted installations.
        /// </summary>
        public IEnumerable<RfuFlow> StartedFlows => Items.Where(x => x.InstallationStarted);

        /// <summary>
        /// Two null flows count as the same identity, because both sides give a null Id.
        /// </summary>
        protected override bool AreSameIdentity(RfuFlow a, RfuFlow b) => a?.Id == b?.Id;
    }

    public class DemoRfuCache : RfuCache
    {
        private const string LocalDataFileName = @"DemoRfuItemCache.json";

        public DemoRfuCache() : base(LocalDataFileName)
        {
            // Writes the loaded items straight back to the demo file.
            Save();
        }
    }
}
