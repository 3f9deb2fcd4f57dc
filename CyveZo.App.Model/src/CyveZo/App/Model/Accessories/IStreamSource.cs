/*
 * Declares the settable properties of a stream source: a program slot, a name, a Bluetooth
 * address, a bonded serial number, availability, an auto-stream flag, and a program category and a
 * proximity accessory category.
 */
namespace Model.Accessories
{
    public interface IStreamSource
    {
        int ProgramSlot { get; set; }

        string Name { get; set; }

        byte[] BluetoothAddress { get; set; }

        bool IsAutoStreamEnabled { get; set; }

        bool IsAvailable { get; set; }

        byte[] BondedSerialNumber { get; set; }

        ProgramCategory Category { get; set; }

        ProgramAccessoryType ProximityAccessoryCategory { get; set; }
    }
}
