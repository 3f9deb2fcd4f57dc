namespace CyveZo.XPlatform.Logging
{
    /// <summary>
    /// Levels from the most verbose up.
    /// </summary>
    public enum LogLevel
    {
        Trace,
        Debug,
        Info,
        Warn,
        Error,
        Fatal,
    }
}
