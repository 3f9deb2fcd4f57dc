using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using CyveZo.App.BLE;

namespace CyveZo.App.HI
{
	/// <summary>
	/// Platform device manager interface.
	/// </summary>
	public interface IHIPlatformDeviceManager
	{
		/// <summary>
		/// Connect the specified device using the given token.
		/// </summary>
		/// <param name="device">Device to connect to.</param>
		/// <param name="serviceUUIDs">Set of services to retrieve.</param>
		/// <param name="token">An optional cancellation token.</param>
		Task<IHIPlatform> Connect( IBLEDevice device, List<Guid> serviceUUIDs = null, CancellationToken token = default( CancellationToken ) );

		/// <summary>
		/// Gets the specified device platform.
		/// </summary>
		/// <param name="device">Device to retrieve platform from.</param>
		IHIPlatform Get( IBLEDevice device );

		/// <summary>
		/// Disconnects the specified platform.
		/// </summary>
		/// <param name="platform">The platform to disconnect.</param>
		void Disconnect( IHIPlatform platform );

		/// <summary>
		/// Disconnects the specified device.
		/// </summary>
		/// <param name="device">Device to remove.</param>
		void Disconnect( IBLEDevice device );
	}
}
