// Stand-in for MvvmCross 5.1 (not served): disposing of objects that may be disposable.
using System;

namespace MvvmCross.Platform.Core
{
    public static class MvxObjectExtensions
    {
        public static void DisposeIfDisposable(this object thing)
        {
            (thing as IDisposable)?.Dispose();
        }
    }
}
