using System;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace Common.Events
{
    /// <summary>
    /// Subscribes a handler to an event until the returned object is disposed. The event source
    /// holds the handler's target only weakly; once the target is collected, the next event
    /// unsubscribes.
    /// </summary>
    public static class WeakEventHandler
    {
        public static IDisposable Register<TDelegate>(Action<TDelegate> subscribe, Action<TDelegate> unsubscribe, TDelegate handler)
            where TDelegate : Delegate
        {
            var subscription = new Subscription<TDelegate>(handler, unsubscribe);
            subscribe(subscription.Forwarder);
            return subscription;
        }

        private sealed class Subscription<TDelegate> : IDisposable where TDelegate : Delegate
        {
            private readonly WeakReference<object> _target;
            private readonly MethodInfo _method;
            private Action<TDelegate> _unsubscribe;

            public Subscription(TDelegate handler, Action<TDelegate> unsubscribe)
            {
                _target = handler.Target != null ? new WeakReference<object>(handler.Target) : null;
                _method = handler.Method;
                _unsubscribe = unsubscribe;
                Forwarder = CreateForwarder();
            }

            public TDelegate Forwarder { get; }

            /// <summary>
            /// A delegate of the event's type that packs its arguments and calls Invoke.
            /// </summary>
            private TDelegate CreateForwarder()
            {
                var parameters = typeof(TDelegate).GetMethod("Invoke").GetParameters()
                    .Select(p => Expression.Parameter(p.ParameterType)).ToArray();
                var arguments = Expression.NewArrayInit(typeof(object), parameters.Select(p => Expression.Convert(p, typeof(object))));
                var invoke = typeof(Subscription<TDelegate>).GetMethod(nameof(Invoke), BindingFlags.NonPublic | BindingFlags.Instance);
                var body = Expression.Call(Expression.Constant(this), invoke, arguments);
                return Expression.Lambda<TDelegate>(body, parameters).Compile();
            }

            private void Invoke(object[] arguments)
            {
                object target = null;
                if (_target != null && !_target.TryGetTarget(out target))
                {
                    Dispose();
                    return;
                }
                _method.Invoke(target, arguments);
            }

            public void Dispose()
            {
                var unsubscribe = _unsubscribe;
                _unsubscribe = null;
                unsubscribe?.Invoke(Forwarder);
            }
        }
    }
}
