/*
 * Returns an ITracer whose span methods have empty bodies. Its four properties only store what
 * callers assign, and Initialize just sets IsInitialized.
 */
using Microsoft.Extensions.Logging;

namespace CyveZo.App.Tracing
{
    /// <summary>
    /// Makes the tracer of a build that traces nothing: it takes every call and writes nothing.
    /// </summary>
    public static class NoopTracerFactory
    {
        /// <summary>
        /// Each call makes a new instance, and no state is shared between instances.
        /// </summary>
        public static ITracer Create() => new NoopTracer();

        private class NoopTracer : ITracer
        {
            public string ServiceName { get; set; }
            public ITracerEnvironmentVariables EnvironmentVariables { get; set; }
            public ILoggerFactory LoggerFactory { get; set; }
            public bool IsInitialized { get; set; }

            /// <summary>
            /// Reads none of the configuration properties, so it succeeds even when they are all
            /// unset.
            /// </summary>
            public void Initialize() => IsInitialized = true;

            /// <summary>
            /// Names and flags are ignored, so calls in any order, such as Finish without Start,
            /// have no effect.
            /// </summary>
            public void Create(string operationName)
            {
            }

            public void CreateAndStart(string operationName, bool finishOnDispose = true)
            {
            }

            public void Start(string operationName, bool finishOnDispose = true)
            {
            }

            public void Log(string operationName, string message)
            {
            }

            public void Finish(string operationName)
            {
            }
        }
    }
}
