// Stand-in for Mono.Android (not served): Android.OS.Handler, posts work to a looper's thread.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Android.OS
{
    /// <summary>
    /// Work posted with a delay joins the looper's queue when the delay is over, unless it was
    /// removed before. A looper that has quit takes no more work: posting to it returns false.
    /// </summary>
    public class Handler : Java.Lang.Object
    {
        private readonly Looper _looper;
        private readonly List<Pending> _pending = new List<Pending>();

        /// <summary>
        /// A handler of the calling thread's looper; a thread without one cannot have a handler.
        /// </summary>
        public Handler() : this(Looper.MyLooper() ?? throw new Java.Lang.RuntimeException("Can't create handler inside thread that has not called Looper.prepare()"))
        {
        }

        public Handler(Looper looper)
        {
            _looper = looper;
        }

        public Looper Looper => _looper;

        public bool Post(Action action) => PostDelayed(action, 0);

        public bool PostDelayed(Action action, long delayMillis)
        {
            var pending = new Pending(action);
            lock (_pending)
            {
                _pending.Add(pending);
            }

            if (delayMillis <= 0)
            {
                return _looper.Enqueue(() => Run(pending));
            }

            Task.Delay(TimeSpan.FromMilliseconds(delayMillis)).ContinueWith(_ => _looper.Enqueue(() => Run(pending)));
            return !_looper.HasQuit;
        }

        public void RemoveCallbacks(Action action)
        {
            lock (_pending)
            {
                _pending.RemoveAll(p => p.Action == action);
            }
        }

        /// <summary>
        /// With a null token, removes every pending piece of work.
        /// </summary>
        public void RemoveCallbacksAndMessages(Java.Lang.Object token)
        {
            if (token != null)
            {
                return;
            }

            lock (_pending)
            {
                _pending.Clear();
            }
        }

        private void Run(Pending pending)
        {
            lock (_pending)
            {
                if (!_pending.Remove(pending))
                {
                    return;
                }
            }

            pending.Action();
        }

        private sealed class Pending
        {
            public Pending(Action action)
            {
                Action = action;
            }

            public Action Action { get; }
        }
    }
}
