/*
 * Builds a PersistenceManager over the plain preference file for the given context and hands it
 * out as an untyped object or as IPersistenceManager. It declares no dependencies and
 * DelayedParallel initialization.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.Content;
using Common;

namespace Persistence.Droid
{
	public class PersistenceDroidManagerFactory : IManagerFactory, ICreator<IPersistenceManager>
	{
		private readonly Context _context;

		public PersistenceDroidManagerFactory(Context context)
		{
			_context = context;
		}

		/// <summary>
		/// Awaits the typed explicit implementation and returns its result boxed as object.
		/// </summary>
		public async Task<object> CreateInstance()
		{
			return await ((ICreator<IPersistenceManager>)this).CreateInstance();
		}

		Task<IPersistenceManager> ICreator<IPersistenceManager>.CreateInstance() => Task.FromResult<IPersistenceManager>(new PersistenceManager(_context));

		public List<Type> Dependencies => null;

		public ManagerInitializationMode InitializationMode => ManagerInitializationMode.DelayedParallel;
	}
}
