/*
 * Factory that creates EntryFlowEvents lazily, returning it as an already completed task and
 * declaring no dependencies (null).
 */
using Common;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Gandalf.ViewModels.EntryFlow
{
    public class EntryFlowEventsFactory : IManagerFactory
    {
        public Task<object> CreateInstance()
        {
            return Task.FromResult((object)new EntryFlowEvents());
        }

        public List<System.Type> Dependencies => null;

        public ManagerInitializationMode InitializationMode => ManagerInitializationMode.Lazy;
    }
}
