/*
 * Hands out the persistence manager that PlatformSingletons already created instead of building a
 * new one, so every caller gets the same instance, or null if PlatformSingletons.Init has not run.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Common;
using Persistence;

namespace Gandalf.Droid.Platform.Persistence 
{
    public class PlatformPersistenceManagerFactory : IManagerFactory, ICreator<IPersistenceManager>
    {
        #region ICreator<IPersistenceManager>
        /// <summary>
        /// Explicit implementation for typed callers; the public CreateInstance returns the same
        /// instance typed as Object.
        /// </summary>
        Task<IPersistenceManager> ICreator<IPersistenceManager>.CreateInstance() => Task.FromResult(PlatformSingletons.PersistenceManager);
        #endregion

        #region IManagerFactory

        public ManagerInitializationMode InitializationMode => ManagerInitializationMode.Eager;
        public IPersistenceManager CreateSync() => PlatformSingletons.PersistenceManager;
        public List<Type> Dependencies => null;

        public Task<Object> CreateInstance() => Task.FromResult<Object>(PlatformSingletons.PersistenceManager);
        #endregion
    }
}
