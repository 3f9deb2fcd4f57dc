// Stand-in for Mono.Android (not served): Java.Lang.Throwable, an exception with a Java stack trace.
using System.Linq;

namespace Java.Lang
{
    public class Throwable : System.Exception
    {
        private StackTraceElement[] _stackTrace;

        public Throwable(string message) : base(message)
        {
        }

        /// <summary>
        /// Once a Java stack has been set, it is the stack trace this exception reports.
        /// </summary>
        public override string StackTrace =>
            _stackTrace == null ? base.StackTrace : string.Join("\n", _stackTrace.Select(e => $"\tat {e}"));

        public virtual void SetStackTrace(StackTraceElement[] stackTrace)
        {
            _stackTrace = stackTrace;
        }
    }
}
