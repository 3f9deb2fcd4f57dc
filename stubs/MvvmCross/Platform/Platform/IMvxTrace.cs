// Stand-in for MvvmCross 5.1 (not served): the trace sink an app registers.
using System;

namespace MvvmCross.Platform.Platform
{
    public interface IMvxTrace
    {
        void Trace(MvxTraceLevel level, string tag, Func<string> message);
        void Trace(MvxTraceLevel level, string tag, string message);
        void Trace(MvxTraceLevel level, string tag, string message, params object[] args);
    }
}
