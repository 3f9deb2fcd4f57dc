// Stand-in for Mono.Android (not served): Android.Util.Log, the system log.
namespace Android.Util
{
    /// <summary>
    /// The host's system log is its standard error, one line per entry as logcat shows it.
    /// </summary>
    public static class Log
    {
        public static int Debug(string tag, string msg)
        {
            var line = $"D/{tag}: {msg}";
            System.Console.Error.WriteLine(line);
            return line.Length;
        }
    }
}
