/*
 * Produces GATT server descriptions, either parsed from a stream or looked up by platform.
 */
using System.IO;
using System.Threading.Tasks;
namespace BLE.GATT
{
	public interface IGATTDescriptionManager
	{
		Task<GATTServerDescription> Load (Stream stream);
		Task<GATTServerDescription> GetDescription(GATTDescriptionPlatform platform);
	}

}
