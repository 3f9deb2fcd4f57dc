using System;
using System.ComponentModel;
using System.Linq;
using Common;

namespace Model.Extensions.PropertyChangedSubscription
{
    /// <summary>
    /// Holds one subscription per entry and disposes them all together. A name listed twice is
    /// subscribed twice.
    /// </summary>
    internal class MultiplePropertyChangedUnsubscriber : IDisposable
    {
        private readonly PropertyChangedUnsubscriber<object>[] _unsubscribers;

        /// <summary>
        /// Leaves _unsubscribers null, which Dispose tolerates.
        /// </summary>
        private MultiplePropertyChangedUnsubscriber()
        {
        }

        public MultiplePropertyChangedUnsubscriber(INotifyPropertyChanged source, Action<object> action, string[] propertyNames)
        {
            // A null array throws ArgumentNullException, and an empty one subscribes to nothing.
            _unsubscribers = propertyNames.Select(x => new PropertyChangedUnsubscriber<object>(source, x, action)).ToArray();
        }

        public MultiplePropertyChangedUnsubscriber(INotifyPropertyChanged source, (string propertyName, Action<object> action)[] propertyPairs)
        {
            _unsubscribers = propertyPairs.Select(x => new PropertyChangedUnsubscriber<object>(source, x.propertyName, x.action)).ToArray();
        }

        public MultiplePropertyChangedUnsubscriber(INotifyPropertyChanged source, (string propertyName, Action action)[] propertyPairs)
        {
            _unsubscribers = propertyPairs.Select(x => new PropertyChangedUnsubscriber<object>(source, x.propertyName, x.action)).ToArray();
        }

        public void Dispose()
        {
            // A null array and null entries are both skipped.
            _unsubscribers?.ForEach(x => x?.Dispose());
        }
    }
    /// <summary>
    /// Contains extension methods for easy binding to INotifyPropertyChanged 
    /// properties.
    /// </summary>
    public static class PropertyChangedExtensions
    {
        /// <summary>
        /// Subscribes the handler to receive notifications when the specified
        /// property changes.
        /// </summary>
        /// <typeparam name="TModel">The type of the target object.</typeparam>
        /// <param name="source">The object to subscribe to.</param>
        /// <param name="propertyName">The property to monitor for changes.</param>
        /// <param name="action">The action to take if the property changes.</param>
        /// <returns>A disposable object that unsubscribes the specified action from the property changed event.</returns>
        public static IDisposable SubscribePropertyChanged<TModel>(this INotifyPropertyChanged source, string propertyName, Action<TModel> action)
        {
            // TModel cannot be inferred from an untyped lambda. Unless it is given explicitly,
            // such a call binds to the Action<object> overload.
            return new PropertyChangedUnsubscriber<TModel>(source, propertyName, action);
        }

        /// <summary>
        /// Subscribes the handler to receive notifications when the specified
        /// property changes.
        /// </summary>
        /// <param name="source">The object to subscribe to.</param>
        /// <param name="propertyName">The property to monitor for changes.</param>
        /// <param name="action">The action to take if the property changes.</param>
        /// <returns>A disposable object that unsubscribes the specified action from the property changed event.</returns>
        public static IDisposable SubscribePropertyChanged(this INotifyPropertyChanged source, string propertyName, Action action)
        {
            return new PropertyChangedUnsubscriber<object>(source, propertyName, action);
        }

        /// <summary>
        /// Subscribes the handler to receive notifications when the specified
        /// property changes.
        /// </summary>
        /// <param name="source">The object to subscribe to.</param>
        /// <param name="propertyName">The property to monitor for changes.</param>
        /// <param name="action">The action to take if the property changes.</param>
        /// <returns>A disposable object that unsubscribes the specified action from the property changed event.</returns>
        public static IDisposable SubscribePropertyChanged(this INotifyPropertyChanged source, string propertyName, Action<object> action)
        {
            return new PropertyChangedUnsubscriber<object>(source, propertyName, action);
        }

        /// <summary>
        /// Subscribes the handler to receive notifications when any of the
        /// specified properties change.
        /// </summary>
        /// <param name="source">The object to subscribe to.</param>
        /// <param name="action">The action to take if any of the properties change.</param>
        /// <param name="propertyNames">The properties to monitor for changes.</param>
        /// <returns>A disposable object that unsubscribes the specified action from the property changed events.</returns>
        public static IDisposable SubscribePropertyChanged(this INotifyPropertyChanged source, Action<object> action, params string[] propertyNames)
        {
            // With no property names, the call still returns a disposable that unsubscribes
            // nothing.
            return new MultiplePropertyChangedUnsubscriber(source, action, propertyNames);
        }

        public static IDisposable SubscribePropertyChanged(this INotifyPropertyChanged source, params (string propertyName, Action<object> action)[] actions)
        {
            // Each tuple pairs a property with its own action, and the returned object removes all
            // of them at once.
            return new MultiplePropertyChangedUnsubscriber(source, actions);
        }

        public static IDisposable SubscribePropertyChanged(this INotifyPropertyChanged source, params (string propertyName, Action action)[] actions)
        {
            // Same as above, for actions that take no argument.
            return new MultiplePropertyChangedUnsubscriber(source, actions);
        }
    }
}
