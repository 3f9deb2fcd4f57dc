using System;
using System.Collections.Generic;

namespace Common
{
    /// <summary>
    /// Builds a manager for <see cref="Singleton"/>. Dependencies (null for none) are created
    /// first; InitializationMode tells whether StartUp creates it or the first Get does.
    /// </summary>
    public interface IManagerFactory : ICreator<object>
    {
        List<Type> Dependencies { get; }

        ManagerInitializationMode InitializationMode { get; }
    }
}
