/*
 * Names the two log kinds, Logs and UserLogs, that callers pick between.
 */
namespace Gandalf.Managers.LoggingManager
{
    public enum LogType
    {
        Logs,
        UserLogs
    }
}
