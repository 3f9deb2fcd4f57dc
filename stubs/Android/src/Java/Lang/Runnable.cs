// Stand-in for Mono.Android (not served): Java.Lang.Runnable, an action as a runnable.
using System;

namespace Java.Lang
{
    public sealed class Runnable : Object, IRunnable
    {
        private readonly Action _handler;

        public Runnable(Action handler)
        {
            _handler = handler;
        }

        public void Run() => _handler();
    }
}
