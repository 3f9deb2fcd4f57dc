// Stand-in for MvvmCross 5.1 (not served): static trace that hands lines to the registered IMvxTrace.
using MvvmCross.Platform.IoC;

namespace MvvmCross.Platform.Platform
{
    /// <summary>
    /// Lines go to the IMvxTrace registered in the container; without one they are dropped. A
    /// line without arguments is handed on as it is, not as a format.
    /// </summary>
    public static class MvxTrace
    {
        private const string DefaultTag = "mvx";

        public static void Trace(string message, params object[] args)
        {
            TaggedTrace(MvxTraceLevel.Diagnostic, DefaultTag, message, args);
        }

        public static void Trace(MvxTraceLevel level, string message, params object[] args)
        {
            TaggedTrace(level, DefaultTag, message, args);
        }

        public static void Warning(string message, params object[] args)
        {
            TaggedTrace(MvxTraceLevel.Warning, DefaultTag, message, args);
        }

        public static void TaggedTrace(string tag, string message, params object[] args)
        {
            TaggedTrace(MvxTraceLevel.Diagnostic, tag, message, args);
        }

        public static void TaggedTrace(MvxTraceLevel level, string tag, string message, params object[] args)
        {
            if (MvxSimpleIoCContainer.Instance.TryResolve(typeof(IMvxTrace), out var trace))
            {
                if (args == null || args.Length == 0)
                {
                    ((IMvxTrace)trace).Trace(level, tag, message);
                }
                else
                {
                    ((IMvxTrace)trace).Trace(level, tag, message, args);
                }
            }
        }
    }
}
