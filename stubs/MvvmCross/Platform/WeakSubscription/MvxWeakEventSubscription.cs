// Stand-in for MvvmCross 5.1 (not served): event subscriptions that do not keep the listener alive.
using System;
using System.Reflection;

namespace MvvmCross.Platform.WeakSubscription
{
    /// <summary>
    /// Subscribes to an event of the source and forwards it to the handler while the handler's
    /// target is alive. Once the target has been collected, the next event removes the
    /// subscription; Dispose removes it at once.
    /// </summary>
    public class MvxWeakEventSubscription<TSource, TEventArgs> : IDisposable
        where TSource : class
    {
        private readonly WeakReference _source;
        private readonly EventInfo _eventInfo;
        private readonly WeakReference _target;
        private readonly MethodInfo _method;
        private readonly Delegate _sourceHandler;
        private bool _subscribed;

        public MvxWeakEventSubscription(TSource source, string eventName, EventHandler<TEventArgs> targetEventHandler)
            : this(source, typeof(TSource).GetEvent(eventName), targetEventHandler)
        {
        }

        protected MvxWeakEventSubscription(TSource source, EventInfo eventInfo, Delegate targetEventHandler)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));
            if (eventInfo == null)
                throw new ArgumentException("Event not found on " + typeof(TSource).Name);

            _source = new WeakReference(source);
            _eventInfo = eventInfo;
            _target = targetEventHandler.Target == null ? null : new WeakReference(targetEventHandler.Target);
            _method = targetEventHandler.GetMethodInfo();

            // One delegate of the event's own type (EventHandler, PropertyChangedEventHandler, …)
            // that calls OnSourceEvent.
            var onSourceEvent = typeof(MvxWeakEventSubscription<TSource, TEventArgs>)
                .GetMethod(nameof(OnSourceEvent), BindingFlags.Instance | BindingFlags.NonPublic);
            _sourceHandler = Delegate.CreateDelegate(eventInfo.EventHandlerType, this, onSourceEvent);
            _eventInfo.AddEventHandler(source, _sourceHandler);
            _subscribed = true;
        }

        private void OnSourceEvent(object sender, TEventArgs e)
        {
            object target = null;
            if (_target != null)
            {
                target = _target.Target;
                if (target == null)
                {
                    Dispose();
                    return;
                }
            }
            _method.Invoke(target, new object[] { sender, e });
        }

        public void Dispose()
        {
            if (!_subscribed)
                return;
            _subscribed = false;
            var source = _source.Target;
            if (source != null)
            {
                _eventInfo.RemoveEventHandler(source, _sourceHandler);
            }
        }
    }
}
