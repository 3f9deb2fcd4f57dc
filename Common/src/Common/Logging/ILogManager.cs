using System;

namespace Common.Logging
{
    /// <summary>
    /// Hands out loggers named after a type.
    /// </summary>
    public interface ILogManager
    {
        ILogger GetLogger(Type type);

        ILogger GetLogger<T>();
    }
}
