using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.Content;
using Common;

namespace BLE.Droid
{
	/// <summary>
	/// Creates the Android BLE manager on the given context; Initialize is left to its users.
	/// </summary>
	public class BLEDroidManagerFactory : IManagerFactory
	{
		readonly Context _context;

		public BLEDroidManagerFactory(Context context)
		{
			_context = context;
		}

		public Task<object> CreateInstance()
		{
			return Task.FromResult<object>(new BLEDroidManager(_context));
		}

		public List<Type> Dependencies => null;

		public ManagerInitializationMode InitializationMode => ManagerInitializationMode.OnFirstUseAsync;
	}
}
