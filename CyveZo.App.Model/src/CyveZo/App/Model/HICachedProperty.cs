/*
 * Wraps one platform property of type T and keeps a copy of its last raw value. AttachPlatform
 * stores the platform and fetches the wrapped property only on the first attach. ValueChanged
 * copies the wrapped property's Data into the cache, and CachedValue reads or replaces that copy.
 * Lookup, LookupProperty and Map let callers find or filter this holder by property type.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Common.Logging;
using BLE.HI;

namespace Model
{
    // The idea of this class it to cache the last received value so a newly
    // attached HI will have the same values as the other HI and thus can
    // be syncronized with the state of the already connected HI.
    
    internal class HICachedProperty<T> : IPlatformHolder where T : class, IHIProperty
    {
        private static readonly ILogger logger =  LogProvider.LogManager.GetLogger<HICachedProperty<T>>();

        /// <summary>
        /// Marked to be left out of JSON. Both are filled in again by AttachPlatform.
        /// </summary>
        [JsonIgnore] private IHIPlatform platform = null;
        [JsonIgnore] private T wrapped = null;
        private byte[] currentValue = null;
        private HICachedPropertyStrategy strategy;

        public HICachedProperty(HICachedPropertyStrategy s)
        {
            strategy = s;
        }

        // For JSON hydration
        public HICachedProperty()
        {
        }

        public string Name
        {
            get { return wrapped?.Name; }
            set { }
        }

        public IHIPlatform Platform => platform;

        /// <summary>
        /// Strategy and CachedValue have public setters, so the parameterless constructor plus
        /// these setters can restore a holder from stored data.
        /// </summary>
        public HICachedPropertyStrategy Strategy
        {
            get { return strategy; }
            set { strategy = value; }
        }

        public byte[] CachedValue
        {
            get { return currentValue; }
            set { currentValue = value; }
        }

        public IPlatformHolder[] Children
        {
            get { return null; }
            set { }
        }

        public async Task AttachPlatform(IHIPlatform hiPlatform, HearingInstrument instrument)
        {
            platform = hiPlatform;
            // A later attach keeps the property fetched the first time and only replaces the
            // platform reference.
            if (wrapped == null)
            {
                wrapped = (T) await platform.GetProperty(typeof(T));
            }
        }

        public S Lookup<S>() where S : class, IHIProperty
        {
            // Returns null before the first attach, or when the wrapped property is not an S.
            return wrapped as S;
        }

        public IPlatformHolder LookupProperty(Type t)
        {
            // Matches T exactly; a base or derived type of T returns null.
            if (typeof(T) == t)
            {
                return this;
            }

            return null;
        }

        public List<IHIProperty> Map(MapMethod mapMethod)
        {
            // The predicate is called only once a property has been fetched. A false result or a
            // missing property gives an empty list, never null.
            if (wrapped != null && mapMethod(this, wrapped))
            {
                return new List<IHIProperty> {wrapped};
            }

            return new List<IHIProperty>();
        }

        [SuppressMessage("ReSharper", "StringLiteralTypo")]
        public void ValueChanged()
        {
            logger.Debug("Changed value");
            // Before any attach, wrapped is null and this line clears the cache to null.
            currentValue = wrapped?.Data;
        }
    }
}
