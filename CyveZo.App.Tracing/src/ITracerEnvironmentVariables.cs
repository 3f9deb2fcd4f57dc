namespace CyveZo.App.Tracing
{
    /// <summary>
    /// Where a tracer sends its spans: a host and port, or a folder.
    /// </summary>
    public interface ITracerEnvironmentVariables
    {
        string Host { get; set; }
        int Port { get; set; }
        string FilePath { get; set; }
    }
}
