/*
 * Creates the entry flow manager from the registered persistence, connection and hearing model
 * singletons and returns it as an already completed task.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Common;
using Model;
using MvvmCross.Platform;
using Persistence;

namespace Gandalf.Classes
{
    public class EntryFlowManagerFactory : IManagerFactory
    {
        public Task<object> CreateInstance()
        {
            var persistenceManager = Mvx.GetSingleton<IPersistenceManager>();
            var connectionManager = Mvx.GetSingleton<IConnectionManager>();
            var hearingModel = Mvx.GetSingleton<IHearingModel>();

            return Task.FromResult<object>(new EntryFlowManager(persistenceManager, connectionManager, hearingModel));
        }

        /// <summary>
        /// Declares no dependencies by returning null rather than an empty list.
        /// </summary>
        public List<Type> Dependencies => null;
        
        public ManagerInitializationMode InitializationMode => ManagerInitializationMode.InitializeInBackground;
    }
}
