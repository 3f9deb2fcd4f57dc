// Stand-in for Mono.Android (not served): Android.OS.Looper, a thread that runs queued work in order.
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace Android.OS
{
    /// <summary>
    /// The main looper owns the main thread of the app's process. Work it runs that awaits comes
    /// back to it, as on the Android UI thread; an exception thrown there ends the process, as a
    /// crash does. A host that starts the app anew in the same process prepares a main looper for
    /// each start and quits it when the start ends: what the ended start's work posts to the main
    /// thread from then on (its handlers, awaits, delayed work) is dropped, as a process that has
    /// died runs nothing more, until the host prepares the next one.
    /// </summary>
    public sealed class Looper : Java.Lang.Object
    {
        private static readonly object Sync = new object();
        private static Looper _main;

        [ThreadStatic]
        private static Looper _current;

        private readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();
        private readonly Thread _thread;
        private volatile bool _busy;
        private volatile bool _quit;

        private Looper(string name)
        {
            _thread = new Thread(Loop) { IsBackground = true, Name = name };
            _thread.Start();
        }

        /// <summary>
        /// The main looper the host prepared last; made on first use when it prepared none.
        /// </summary>
        public static Looper MainLooper
        {
            get
            {
                lock (Sync)
                {
                    return _main ??= new Looper("main");
                }
            }
        }

        /// <summary>
        /// The host starts the app's process: a new main looper, the process's from now on.
        /// </summary>
        public static void PrepareMainLooper()
        {
            lock (Sync)
            {
                _main = new Looper("main");
            }
        }

        /// <summary>
        /// The looper of the calling thread, or null when it has none.
        /// </summary>
        public static Looper MyLooper() => _current;

        public bool IsCurrentThread => Thread.CurrentThread == _thread;

        public MessageQueue Queue => new MessageQueue(this);

        /// <summary>
        /// Whether the looper is waiting for work (none queued and none running) or has quit.
        /// </summary>
        internal bool IsIdle => _quit || (_queue.Count == 0 && !_busy);

        internal bool HasQuit => _quit;

        /// <summary>
        /// Ends the looper: the work still queued is dropped, and so is what is posted later.
        /// Called from another thread, it returns once the work running now is done.
        /// </summary>
        public void Quit()
        {
            _quit = true;
            _queue.CompleteAdding();
            if (!IsCurrentThread)
            {
                _thread.Join();
            }
        }

        /// <summary>
        /// False, the work dropped, once the looper has quit.
        /// </summary>
        internal bool Enqueue(Action action)
        {
            try
            {
                return !_quit && _queue.TryAdd(action);
            }
            catch (InvalidOperationException)
            {
                return false;
            }
        }

        private void Loop()
        {
            _current = this;
            SynchronizationContext.SetSynchronizationContext(new LooperSynchronizationContext(this));
            foreach (var action in _queue.GetConsumingEnumerable())
            {
                if (_quit)
                {
                    break;
                }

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
