namespace Common.Logging
{
    /// <summary>
    /// Levels from the most verbose up; All is the app's switch for "logging off".
    /// </summary>
    public enum LogLevel
    {
        All,
        Trace,
        Debug,
        Info,
        Warn,
        Error,
        Fatal,
    }
}
