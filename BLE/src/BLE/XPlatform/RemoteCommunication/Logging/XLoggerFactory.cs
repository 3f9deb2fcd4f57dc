using System;
using CyveZo.XPlatform.Logging;

namespace BLE.XPlatform.RemoteCommunication.Logging
{
    /// <summary>
    /// Loggers that write to the app's log (Common.Logging); its configuration filters them.
    /// </summary>
    public class XLoggerFactory : ILoggerFactory
    {
        public LoggerBase CreateLogger(Type type)
        {
            return new XLogger(Common.Logging.LogProvider.LogManager.GetLogger(type));
        }

        private class XLogger : LoggerBase
        {
            private readonly Common.Logging.ILogger logger;

            public XLogger(Common.Logging.ILogger logger) : base(LogLevel.Trace)
            {
                this.logger = logger;
            }

            public override void WriteLog(LogLevel logLevel, string message)
            {
                WriteLog(logLevel, null, message);
            }

            public override void WriteLog(LogLevel logLevel, Exception ex, string message)
            {
                switch (logLevel)
                {
                    case LogLevel.Trace: logger.Trace(ex, "{0}", message); break;
                    case LogLevel.Debug: logger.Debug(ex, "{0}", message); break;
                    case LogLevel.Info: logger.Info(ex, "{0}", message); break;
                    case LogLevel.Warn: logger.Warn(ex, "{0}", message); break;
                    case LogLevel.Error: logger.Error(ex, "{0}", message); break;
                    default: logger.Fatal(ex, "{0}", message); break;
                }
            }
        }
    }
}
