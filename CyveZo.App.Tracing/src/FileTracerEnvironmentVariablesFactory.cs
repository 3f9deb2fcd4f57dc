/*
 * Builds file tracer configuration from a directory path, returned through the
 * ITracerEnvironmentVariables interface.
 */
namespace CyveZo.App.Tracing
{
    public class FileTracerEnvironmentVariablesFactory
    {
        public static ITracerEnvironmentVariables Create(string filePath)
        {
            return new FileTracerEnvironmentVariables(filePath);
        }
    }
}
