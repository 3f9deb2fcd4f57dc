// Stand-in for MvvmCross 5.1 (not served): the weak subscriptions for property, collection and other events.
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Reflection;

namespace MvvmCross.Platform.WeakSubscription
{
    public class MvxNotifyPropertyChangedEventSubscription : MvxWeakEventSubscription<INotifyPropertyChanged, PropertyChangedEventArgs>
    {
        public MvxNotifyPropertyChangedEventSubscription(INotifyPropertyChanged source, EventHandler<PropertyChangedEventArgs> targetEventHandler)
            : base(source, nameof(INotifyPropertyChanged.PropertyChanged), targetEventHandler)
        {
        }
    }

    public class MvxNotifyCollectionChangedEventSubscription : MvxWeakEventSubscription<INotifyCollectionChanged, NotifyCollectionChangedEventArgs>
    {
        public MvxNotifyCollectionChangedEventSubscription(INotifyCollectionChanged source, EventHandler<NotifyCollectionChangedEventArgs> targetEventHandler)
            : base(source, nameof(INotifyCollectionChanged.CollectionChanged), targetEventHandler)
        {
        }
    }

    /// <summary>
    /// For an event of any handler type whose arguments derive from EventArgs.
    /// </summary>
    public class MvxGeneralEventSubscription : MvxWeakEventSubscription<object, EventArgs>
    {
        public MvxGeneralEventSubscription(object source, EventInfo eventInfo, EventHandler<EventArgs> targetEventHandler)
            : base(source, eventInfo, targetEventHandler)
        {
        }
    }

    /// <summary>
    /// Only these three overloads exist in this stub, while MvvmCross also offers WeakSubscribe for
    /// one named property of an INotifyPropertyChanged and for an ICommand's CanExecuteChanged.
    /// </summary>
    public static class MvxWeakSubscriptionExtensionMethods
    {
        public static MvxNotifyPropertyChangedEventSubscription WeakSubscribe(this INotifyPropertyChanged source, EventHandler<PropertyChangedEventArgs> eventHandler)
        {
            return new MvxNotifyPropertyChangedEventSubscription(source, eventHandler);
        }

        public static MvxNotifyCollectionChangedEventSubscription WeakSubscribe(this INotifyCollectionChanged source, EventHandler<NotifyCollectionChangedEventArgs> eventHandler)
        {
            return new MvxNotifyCollectionChangedEventSubscription(source, eventHandler);
        }

        public static MvxGeneralEventSubscription WeakSubscribe(this EventInfo eventInfo, object source, EventHandler<EventArgs> eventHandler)
        {
            return new MvxGeneralEventSubscription(source, eventInfo, eventHandler);
        }
    }
}
