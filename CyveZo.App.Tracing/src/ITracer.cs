using Microsoft.Extensions.Logging;

namespace CyveZo.App.Tracing
{
    /// <summary>
    /// Times named operations: a span is started, checkpoints are logged into it, and it is finished.
    /// </summary>
    public interface ITracer
    {
        string ServiceName { get; set; }
        ITracerEnvironmentVariables EnvironmentVariables { get; set; }
        ILoggerFactory LoggerFactory { get; set; }
        bool IsInitialized { get; set; }

        void Initialize();
        void Create(string operationName);
        void CreateAndStart(string operationName, bool finishOnDispose = true);
        void Start(string operationName, bool finishOnDispose = true);
        void Log(string operationName, string message);
        void Finish(string operationName);
    }
}
