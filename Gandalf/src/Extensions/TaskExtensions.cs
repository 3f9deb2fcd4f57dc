/*
 * Lets a task run unawaited while logging any exception it throws.
 */
using System.Threading.Tasks;
using Common.Logging;

namespace Gandalf.Extensions
{
    public static class TaskExtensions
    {
        static readonly ILogger logger = LogProvider.LogManager.GetLogger(typeof(TaskExtensions));

        /// <summary>
        /// Because the method is async void, the caller has nothing to await. Cancellation
        /// exceptions derive from Exception, so they are logged as errors too.
        /// </summary>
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
