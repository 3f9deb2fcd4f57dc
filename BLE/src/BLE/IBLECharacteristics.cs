/*
 * Contract for a GATT characteristic. Read returns only a status code, not the bytes, so the value
 * is exposed separately through Data. OnCharacteristicChanged reports updates, and
 * DiscoverDescriptors returns the descriptors.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using static BLE.IBLEService;

namespace BLE
{
	public delegate byte[] DataToWrite();

	public interface IBLECharacteristics
	{
		IBLEService Service { get; }
		Guid UUID { get; }
		string Name { get; }
		byte[] Data { get; }
		BLEProperty Properties { get; }
		event CharacteristicChanged OnCharacteristicChanged;
		
		List<IBLEDescriptor> Descriptors { get; }

		Task<BLEStatusCode> Write(byte[] data, bool reliable = false);
		/// <summary>
		/// Overload taking a DataToWrite callback that supplies the bytes instead of a fixed array.
		/// </summary>
		Task<BLEStatusCode> Write(DataToWrite dateSource, bool reliable = false);
		Task<BLEStatusCode> Read();

		Task<List<IBLEDescriptor>> DiscoverDescriptors();
	}

	public delegate void CharacteristicChanged(IBLECharacteristics characteristics);
}
