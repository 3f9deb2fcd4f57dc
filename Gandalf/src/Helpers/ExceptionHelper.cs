using System;
using Common.Logging;

namespace Gandalf.Helpers
{
    /// <summary>
    /// Helper to reduce repeat code of try catch blocks
    /// </summary>
    public static class ExceptionHelper
    {
        private static readonly ILogger logger = LogProvider.LogManager.GetLogger(typeof(ExceptionHelper));
        /// <summary>
        /// Runs the action and logs any exception instead of rethrowing, so callers get no failure
        /// signal.
        /// </summary>
        public static void CatchAll(Action action)
        {
            try
            {
                action();
            }
            catch(Exception ex)
            {
                logger.Error(ex, "Caugth exception in the CatchAll wrapper.");
            }
        }
    }
}
