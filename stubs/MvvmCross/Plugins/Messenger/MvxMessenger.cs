// Stand-in for MvvmCross 5.1 Messenger plugin (not served): publish/subscribe of messages.
using System;
using System.Collections.Generic;
using System.Linq;

namespace MvvmCross.Plugins.Messenger
{
    public abstract class MvxMessage
    {
        protected MvxMessage(object sender)
        {
            Sender = sender ?? throw new ArgumentNullException(nameof(sender));
        }

        public object Sender { get; }
    }

    public enum MvxReference
    {
        Weak,
        Strong,
    }

    /// <summary>
    /// Disposing the token ends the subscription. A weak subscription lasts only as long as its
    /// token is referenced.
    /// </summary>
    public sealed class MvxSubscriptionToken : IDisposable
    {
        private readonly Action _unsubscribe;
        private readonly object _keepAlive;

        internal MvxSubscriptionToken(Guid id, Action unsubscribe, object keepAlive)
        {
            Id = id;
            _unsubscribe = unsubscribe;
            _keepAlive = keepAlive;
        }

        public Guid Id { get; }

        public void Dispose()
        {
            _unsubscribe();
        }
    }

    /// <summary>
    /// This stub's messenger has only Subscribe, Unsubscribe and Publish, whereas MvvmCross's
    /// IMvxMessenger also has SubscribeOnMainThread, SubscribeOnThreadPoolThread, and members that
    /// count or purge subscriptions.
    /// </summary>
    public interface IMvxMessenger
    {
        MvxSubscriptionToken Subscribe<TMessage>(Action<TMessage> deliveryAction, MvxReference reference = MvxReference.Weak)
            where TMessage : MvxMessage;

        void Unsubscribe<TMessage>(MvxSubscriptionToken subscriptionId) where TMessage : MvxMessage;

        void Publish<TMessage>(TMessage message) where TMessage : MvxMessage;
    }

    /// <summary>
    /// Delivers each published message, on the publishing thread, to the live subscriptions for
    /// the message's own type.
    /// </summary>
    public class MvxMessengerHub : IMvxMessenger
    {
        private readonly object _lock = new object();
        private readonly Dictionary<Type, Dictionary<Guid, Func<object, bool>>> _subscriptions =
            new Dictionary<Type, Dictionary<Guid, Func<object, bool>>>();

        public MvxSubscriptionToken Subscribe<TMessage>(Action<TMessage> deliveryAction, MvxReference reference = MvxReference.Weak)
            where TMessage : MvxMessage
        {
            var id = Guid.NewGuid();
            // Delivers the message and answers whether the subscriber is still alive.
            Func<object, bool> subscription;
            if (reference == MvxReference.Strong)
            {
                subscription = message =>
                {
                    deliveryAction((TMessage)message);
                    return true;
                };
            }
            else
            {
                var weak = new WeakReference<Action<TMessage>>(deliveryAction);
                subscription = message =>
                {
                    if (!weak.TryGetTarget(out var action))
                    {
                        return false;
                    }
                    action((TMessage)message);
                    return true;
                };
            }
            lock (_lock)
            {
                if (!_subscriptions.TryGetValue(typeof(TMessage), out var forType))
                {
                    _subscriptions[typeof(TMessage)] = forType = new Dictionary<Guid, Func<object, bool>>();
                }
                forType[id] = subscription;
            }
            // A subscription added here, or one removed by the token, Unsubscribe or a dead weak
            // delivery action, publishes no MvxSubscriberChangeMessage in this stub, unlike
            // MvvmCross's hub, which publishes one whenever the subscriptions for a message type
            // change.
            return new MvxSubscriptionToken(id, () => Remove(typeof(TMessage), id), deliveryAction);
        }

        public void Unsubscribe<TMessage>(MvxSubscriptionToken subscriptionId) where TMessage : MvxMessage
        {
            Remove(typeof(TMessage), subscriptionId.Id);
        }

        public void Publish<TMessage>(TMessage message) where TMessage : MvxMessage
        {
            if (message == null)
            {
                throw new ArgumentNullException(nameof(message));
            }
            List<KeyValuePair<Guid, Func<object, bool>>> subscriptions;
            lock (_lock)
            {
                if (!_subscriptions.TryGetValue(message.GetType(), out var forType))
                {
                    return;
                }
                subscriptions = forType.ToList();
            }
            foreach (var subscription in subscriptions)
            {
                if (!subscription.Value(message))
                {
                    Remove(message.GetType(), subscription.Key);
                }
            }
        }

        private void Remove(Type messageType, Guid id)
        {
            lock (_lock)
            {
                if (_subscriptions.TryGetValue(messageType, out var forType))
                {
                    forType.Remove(id);
                }
            }
        }
    }
}
