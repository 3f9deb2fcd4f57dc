/*
 * Defines a node in a tree of holders. Each node has a name, cached bytes, a caching strategy and
 * child holders, and is bound to an IHIPlatform and a HearingInstrument through AttachPlatform.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Newtonsoft.Json;

using BLE.HI;

namespace Model
{
    public interface IPlatformHolder
    {
        string Name
        {
            get;
            set;
        }

        /// <summary>
        /// Platform has only a getter, and JsonIgnore excludes it from Newtonsoft.Json
        /// serialization.
        /// </summary>
        [JsonIgnore]
        IHIPlatform Platform
        {
            get;
        }

        byte[] CachedValue
        {
            get;
            set;
        }

        IPlatformHolder[] Children
        {
            get;
            set;
        }

        HICachedPropertyStrategy Strategy
        {
            get;
            set;
        }

        Task AttachPlatform(IHIPlatform hiPlatform, HearingInstrument instrument);

        /// <summary>
        /// T must be a reference type that implements IHIProperty.
        /// </summary>
        T Lookup<T>() where T : class, IHIProperty;

        IPlatformHolder LookupProperty(Type t);

        List<IHIProperty> Map(MapMethod mapMethod);

        void ValueChanged();
    }

    /// <summary>
    /// MapMethod takes a holder and one of its properties and returns a bool. Map receives a
    /// MapMethod and returns a list of IHIProperty.
    /// </summary>
    public delegate bool MapMethod(IPlatformHolder holder, IHIProperty property);
}
