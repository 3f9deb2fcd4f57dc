/*
 * Carries the log directory FileTracer writes into; FileTracer reads only FilePath, not Host or
 * Port.
 */
namespace CyveZo.App.Tracing
{
    public class FileTracerEnvironmentVariables : ITracerEnvironmentVariables
    {
        public string Host { get; set; }
        public int Port { get; set; }
        public string FilePath { get; set; }

        public FileTracerEnvironmentVariables(string filePath) => FilePath = filePath;
    }
}
