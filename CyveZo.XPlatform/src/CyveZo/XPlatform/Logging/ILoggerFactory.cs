using System;

namespace CyveZo.XPlatform.Logging
{
    /// <summary>
    /// Makes the logger of a class; the platform decides where the messages go.
    /// </summary>
    public interface ILoggerFactory
    {
        LoggerBase CreateLogger(Type type);
    }
}
