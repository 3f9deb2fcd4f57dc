using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Common
{
    /// <summary>
    /// A manager factory around a plain constructor call, run on the first Get.
    /// </summary>
    public class LazySingletonFactory : IManagerFactory
    {
        private readonly Func<object> _create;

        public LazySingletonFactory(Func<object> create)
        {
            _create = create ?? throw new ArgumentNullException(nameof(create));
        }

        public Task<object> CreateInstance() => Task.FromResult(_create());

        public List<Type> Dependencies => null;

        public ManagerInitializationMode InitializationMode => ManagerInitializationMode.Lazy;
    }
}
