// Stand-in for Mono.Android (not served): Android.OS.Handler, posts work to a looper's thread.
using System;

namespace Android.OS
{
    public class Handler : Java.Lang.Object
    {
        private readonly Looper _looper;

        public Handler(Looper looper)
        {
            _looper = looper;
        }

        public bool Post(Action action)
        {
            _looper.Enqueue(action);
            return true;
        }
    }
}
