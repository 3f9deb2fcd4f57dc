using System;
using System.Text;
using System.Threading.Tasks;

namespace BLE.HI.GN
{
	public class GNDeviceName : StringProperty
    {
	//   Device Fitting: The device or application supports changing the device name.
    //Read/Notify by any device.Write by Device Fitting client or accessories.Requirements/limits for name:
    //Up to 22 UTF -8 characters/44 bytes, whichever limit comes first.UTF -8 allows more than 1 byte per character, depending on traditional alphabet char lengths
	    public Task SetDeviceName(string name)
		{
			// The byte count must be strictly below 44, so exactly 44 bytes is rejected. A null
			// name throws from name.Length.
			if (name.Length <= 22 && (Encoding.UTF8.GetByteCount(name) < 44))
				return SetString(name);
			throw new ArgumentException("Name " + name + " is not a valid name. It has to be less than 44 bytes and less than 22 characters");
		}

		public Task<string> GetDeviceName()
		{
			return ReadString();
		}
	}
}
