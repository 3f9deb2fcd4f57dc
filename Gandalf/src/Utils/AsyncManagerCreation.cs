/*
 * Adapts a Create delegate to the manager factory and creator interfaces. CreateInstance simply
 * invokes the delegate, and the adapter reports null dependencies and the default initialization
 * mode.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Common;

namespace Gandalf.Utils
{
    public class AsyncManagerCreation : IManagerFactory, ICreator<object>
    {
        private readonly Create _createCall;

        public AsyncManagerCreation(Create createCall)
        {
            _createCall = createCall ?? throw new ArgumentNullException(nameof(createCall));
        }

        public Task<object> CreateInstance()
        {
            return _createCall();
        }

        public List<Type> Dependencies => null;

        public ManagerInitializationMode InitializationMode => default(ManagerInitializationMode);
    }
}
