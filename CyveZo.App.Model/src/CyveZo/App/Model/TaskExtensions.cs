/*
 * Runs a task without awaiting it at the call site and logs any exception it throws.
 */
using System.Threading.Tasks;
using CyveZo.App.Common.Logging;

namespace CyveZo.App.Model
{
    internal static class TaskExtensions
    {
        private static readonly ILogger logger = LogProvider.LogManager.GetLogger(typeof(TaskExtensions));
        /// <summary>
        /// Being async void, the caller cannot await it or observe its failure. Exceptions are
        /// caught and logged, not rethrown.
        /// </summary>
        public static async void FireAndForgetSafeAsync(this Task task)
        {
            try
            {
                await task;
            }
            catch (System.Exception e)
            {
                logger.Error(e, "FireAndForgetSafeAsync exception");
            }
        }
    }
}
