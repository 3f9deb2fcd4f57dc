// Stand-in for Mono.Android (not served): Android.OS.Looper, a thread that runs queued work in order.
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace Android.OS
{
    /// <summary>
    /// The main looper owns the host's main thread. Work it runs that awaits comes back to it, as
    /// on the Android UI thread; an exception thrown there ends the process, as a crash does.
    /// </summary>
    public sealed class Looper : Java.Lang.Object
    {
        private static readonly Lazy<Looper> Main = new Lazy<Looper>(() => new Looper("main"));

        [ThreadStatic]
        private static Looper _current;

        private readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();
        private readonly Thread _thread;
        private volatile bool _busy;

        private Looper(string name)
        {
            _thread = new Thread(Loop) { IsBackground = true, Name = name };
            _thread.Start();
        }

        public static Looper MainLooper => Main.Value;

        /// <summary>
        /// The looper of the calling thread, or null when it has none.
        /// </summary>
        public static Looper MyLooper() => _current;

        public bool IsCurrentThread => Thread.CurrentThread == _thread;

        internal void Enqueue(Action action) => _queue.Add(action);

        /// <summary>
        /// Whether the looper is waiting for work: none queued and none running.
        /// </summary>
        internal bool IsIdle => _queue.Count == 0 && !_busy;

        public MessageQueue Queue => new MessageQueue(this);

        private void Loop()
        {
            _current = this;
            SynchronizationContext.SetSynchronizationContext(new LooperSynchronizationContext(this));
            foreach (var action in _queue.GetConsumingEnumerable())
            {
                _busy = true;
                action();
                _busy = _queue.Count > 0;
            }
        }

        private sealed class LooperSynchronizationContext : SynchronizationContext
        {
            private readonly Looper _looper;

            public LooperSynchronizationContext(Looper looper)
            {
                _looper = looper;
            }

            public override void Post(SendOrPostCallback d, object state) => _looper.Enqueue(() => d(state));
        }
    }

    /// <summary>
    /// The work queue of a looper, as far as the host asks about it.
    /// </summary>
    public sealed class MessageQueue : Java.Lang.Object
    {
        private readonly Looper _looper;

        internal MessageQueue(Looper looper)
        {
            _looper = looper;
        }

        public bool IsIdle => _looper.IsIdle;
    }
}
