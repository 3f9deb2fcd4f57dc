/*
 * Runs a task unawaited by the caller, catching and logging any exception it throws; being async
 * void, its own completion cannot be awaited.
 */
using System.Threading.Tasks;
using Common.Logging;

namespace Model
{
internal static class TaskExtensions
{
    private static readonly ILogger logger = LogProvider.LogManager.GetLogger(typeof(TaskExtensions));

    public static async void FireAndForgetSafeAsync(this Task task)
    { 
        try
        { 
            await task; 
        } 
        catch (System.Exception ex) 
        {
            logger.Error(ex, "FireAndForgetSafeAsync exception");
        }
    }
}
}
