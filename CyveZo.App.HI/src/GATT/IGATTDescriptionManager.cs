using System.IO;
using System.Threading.Tasks;

namespace CyveZo.App.HI.GATT
{
	/// <summary>
	/// Manager for server descriptions
	/// </summary>
	public interface IGATTDescriptionManager 
	{
		/// <summary>
		/// Load the GATTServerConfiguration from a stream.
		/// </summary>
		/// <returns>Configuration task.</returns>
		/// <param name="stream">Stream to load configuration from.</param>
		Task<GATTServerDescription> Load( Stream stream );

		/// <summary>
		/// Gets the description for the specified platform.
		/// </summary>
		/// <param name="platform">Platform identifying the service to retrieve.</param>
		/// <returns>The description if it exists, null otherwise.</returns>
		Task<GATTServerDescription> GetDescription( GATTDescriptionPlatform platform );
	}
}
