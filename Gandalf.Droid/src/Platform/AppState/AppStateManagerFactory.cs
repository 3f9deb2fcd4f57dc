/*
 * Factory that supplies a new AppStateDroidManager, marked for eager initialization and declaring
 * no dependencies.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Common;
namespace Gandalf.Droid.Platform.AppState
{

    /// <summary>
    /// Handles the creation of platform specific AppStateManagers
    /// </summary>
    public class AppStateManagerFactory : IManagerFactory
    {
        #region ICreator
        /// <summary>
        /// Each call builds a fresh manager and returns it in an already completed task.
        /// </summary>
        public Task<Object> CreateInstance() => Task.FromResult<Object>(new AppStateDroidManager());
        #endregion

        #region IManagerFactory
        public ManagerInitializationMode InitializationMode => ManagerInitializationMode.Eager;
        public List<Type> Dependencies => null;
        #endregion
    }
}
