/*
 * Creates a new HIPlatformDeviceManager with the key given here, possibly null, as an already
 * completed task; it declares no dependencies and asks to be initialized asynchronously on first
 * use.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Common;

namespace BLE.HI
{
	public class HIPlatformDeviceManagerFactory : IManagerFactory, ICreator<object>
	{
		readonly byte[] _key;
		public HIPlatformDeviceManagerFactory (byte[] key = null)
		{
			_key = key;
		}

		#region ICreator implementation
		public Task<object> CreateInstance()
		{
			var device = new HIPlatformDeviceManager(_key);
			return Task.FromResult((object)device);
		}
		#endregion

		#region IManagerFactory implementation

		public List<Type> Dependencies => null;
		public ManagerInitializationMode InitializationMode => ManagerInitializationMode.OnFirstUseAsync;

		#endregion
	}
}
