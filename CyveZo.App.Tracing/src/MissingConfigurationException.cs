using System;

namespace CyveZo.App.Tracing
{
    /// <summary>
    /// Thrown by Initialize when the tracer's configuration is absent or incomplete.
    /// </summary>
    public class MissingConfigurationException : Exception
    {
        public MissingConfigurationException(string message)
            : base(message)
        {
        }
    }
}
