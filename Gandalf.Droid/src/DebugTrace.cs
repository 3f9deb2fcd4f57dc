/*
 * MvvmCross trace sink that accepts every trace call at any level and discards its message, so
 * nothing is written.
 */
using System;
using MvvmCross.Platform.Platform;

namespace Gandalf.Droid
{
    public class DebugTrace : IMvxTrace
    {
        public void Trace(MvxTraceLevel level, string tag, Func<string> message)
        {
        }

        public void Trace(MvxTraceLevel level, string tag, string message)
        {
        }

        public void Trace(MvxTraceLevel level, string tag, string message, params object[] args)
        {
            try
            {
            }
            catch (FormatException)
            {
                // Calls this same overload again with an error-level message, and that message is
                // discarded too.
                Trace(MvxTraceLevel.Error, tag, "Exception during trace of {0} {1}", level, message);
            }
        }
    }
}
