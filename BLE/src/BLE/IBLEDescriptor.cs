/*
 * A descriptor identified by UUID and linked back to its owning characteristic.
 */
using System;
namespace BLE
{
	public interface IBLEDescriptor
	{
		IBLECharacteristics Characteristic { get; }
		Guid UUID { get; }
	}
}
