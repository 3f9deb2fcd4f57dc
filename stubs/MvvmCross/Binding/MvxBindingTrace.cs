// Stand-in for MvvmCross 5.1 (not served): trace of the binding layer.
using MvvmCross.Platform.Platform;

namespace MvvmCross.Binding
{
    public static class MvxBindingTrace
    {
        public static void Trace(MvxTraceLevel level, string message, params object[] args)
        {
            MvxTrace.TaggedTrace(level, "MvxBind", message, args);
        }

        public static void Warning(string message, params object[] args)
        {
            Trace(MvxTraceLevel.Warning, message, args);
        }
    }
}
