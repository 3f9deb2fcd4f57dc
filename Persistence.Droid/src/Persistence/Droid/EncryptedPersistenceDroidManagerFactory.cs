/*
 * Builds an EncryptedPersistenceManager for the given Android context and hands it out either as
 * an untyped object or as IPersistenceManager. It declares no dependencies and the DelayedParallel
 * initialization mode.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.Content;
using Common;

namespace Persistence.Droid
{
	public class EncryptedPersistenceDroidManagerFactory : IManagerFactory, ICreator<IPersistenceManager>
	{
		private readonly Context _context;

		public EncryptedPersistenceDroidManagerFactory(Context context)
		{
			_context = context;
		}

		/// <summary>
		/// Awaits the typed explicit implementation and returns its result boxed as object, so both
		/// paths yield the same kind of manager.
		/// </summary>
		public async Task<object> CreateInstance()
		{
			return await ((ICreator<IPersistenceManager>)this).CreateInstance();
		}

		Task<IPersistenceManager> ICreator<IPersistenceManager>.CreateInstance() => Task.FromResult<IPersistenceManager>(new EncryptedPersistenceManager(_context));

		public List<Type> Dependencies => null;

		public ManagerInitializationMode InitializationMode => ManagerInitializationMode.DelayedParallel;
	}
}
