// Stand-in for MvvmCross 5.1 (not served): trace levels.
namespace MvvmCross.Platform.Platform
{
    public enum MvxTraceLevel
    {
        Diagnostic,
        Warning,
        Error,
    }
}
