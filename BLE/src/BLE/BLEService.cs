/*
 * Builds a service from a fixed set of characteristics, links each one back to this service, and
 * filters them by UUID on request; Device always returns null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace BLE
{
    public class BLEService : IBLEService
    {
        public Guid UUID { get; private set; }
        public List<IBLECharacteristics> Characteristics { get; private set; }
        public string Name { get; private set; }
        public IBLEDevice Device => null;

        public BLEService(Guid guid, string name = null, params BLECharacteristics[] characteristics)
        {
            this.UUID = guid;
            this.Name = name ?? guid.ToString();

            foreach (var characteristic in characteristics)
            {
                characteristic.Service = this;
            }

            this.Characteristics = characteristics.ToList<IBLECharacteristics>();
        }

        public Task<List<IBLECharacteristics>> DiscoverCharacteristics(List<Guid> characteristicsUUID = null)
        {
            // A null filter returns every characteristic; otherwise only those whose UUID is
            // listed come back, in construction order, inside an already completed task.
            return Task.FromResult(Characteristics.Where(c => characteristicsUUID == null || characteristicsUUID.Contains(c.UUID)).ToList());
        }
    }
}
