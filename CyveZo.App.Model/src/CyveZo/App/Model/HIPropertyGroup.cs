/*
 * A composite node of the property tree: it holds child holders, which may be further groups or
 * cached properties, and forwards attach, map and lookup calls to them in array order. It has no
 * value of its own. Strategy always reads None and CachedValue always reads null, their setters
 * ignore input, and ValueChanged does nothing.
 */
using CyveZo.App.HI;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CyveZo.App.Model
{
    /// <summary>
    /// HI-property collection
    /// </summary>
    internal class HIPropertyGroup : IPlatformHolder
    {
        /// <summary>
        /// The parameterless constructor and the public Name and Children setters let Json.NET
        /// rebuild a group from the JSON persisted by HIPropertyGroupFactory.
        /// </summary>
        public HIPropertyGroup()
        {
        }

        public HIPropertyGroup(string name, IPlatformHolder[] holders)
        {
            this.name = name;
            this.holders = holders;
        }

        private string name;
        private IHIPlatform platform;
        private HearingInstrument instrument;

        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
            }
        }

        public HICachedPropertyStrategy Strategy
        {
            get
            {
                return HICachedPropertyStrategy.None;
            }
            set
            {
            }
        }

        private IPlatformHolder[] holders;

        public IPlatformHolder[] Children
        {
            get
            {
                return holders;
            }
            set
            {
                holders = value;
            }
        }

        public byte[] CachedValue
        {
            get
            {
                return null;
            }
            set
            {
            }
        }

        public IHIPlatform Platform => platform;

        /// <summary>
        /// The platform is stored before the children are visited. Each child is awaited before the
        /// next one starts, so they attach one after another in array order.
        /// </summary>
        public async Task AttachPlatform(IHIPlatform hiPlatform, HearingInstrument instrument)
        {
            platform = hiPlatform;
            this.instrument = instrument;
            foreach (var item in holders)
            {
                await item.AttachPlatform(platform, instrument);
            }
        }

        /// <summary>
        /// Concatenates every child's result, in child order, into a new list.
        /// </summary>
        public List<IHIProperty> Map(MapMethod mapMethod)
        {
            var returnValue = new List<IHIProperty>();
            foreach (var item in holders)
            {
                returnValue.AddRange(item.Map(mapMethod));
            }
            return returnValue;
        }

        /// <summary>
        /// A depth-first search that returns the first non-null child result, so when two children
        /// can answer, the earlier one wins. Returns null when no child matches.
        /// </summary>
        public S Lookup<S>() where S : class, IHIProperty
        {
            foreach (var item in holders)
            {
                var resultFromChild = item.Lookup<S>();
                if (resultFromChild != null)
                {
                    return resultFromChild;
                }
            }
            return null;
        }

        /// <summary>
        /// Uses the same first-match order as Lookup, but matches on a runtime type.
        /// </summary>
        public IPlatformHolder LookupProperty(System.Type t)
        {
            foreach (var item in holders)
            {
                var resultFromChild = item.LookupProperty(t);
                if (resultFromChild != null)
                {
                    return resultFromChild;
                }
            }
            return null;
        }

        public void ValueChanged()
        {
        }
    }
}
