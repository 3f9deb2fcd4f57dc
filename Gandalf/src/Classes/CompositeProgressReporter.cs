/*
 * Aggregates a changing set of ProgressReporter<T> objects. It subscribes to each reporter in its
 * collection and to the collection itself, and forwards any reporter's change as its own
 * ProgressChanged. Reporters added or removed through the collection are wired or unwired as the
 * collection reports them, while moves, replaces and resets throw. MinValue and MaxValue scan the
 * current reporters' Progress values. After Dispose, every handler is detached and any access to
 * ProgressReporters throws ObjectDisposedException.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Collections.Specialized;
using Common;

namespace Gandalf.Classes
{
    public sealed class CompositeProgressReporter<T> : IDisposable
    {
        ObservableCollection<ProgressReporter<T>> progressReporters;
        public event EventHandler ProgressChanged;
        void OnProgressChanged()
        {
            ProgressChanged.Raise(this);
        }

        public CompositeProgressReporter()
        {
            ProgressReporters = new ObservableCollection<ProgressReporter<T>>();
        }

        public ObservableCollection<ProgressReporter<T>> ProgressReporters
        {
            get
            {
                if (isDisposed)
                {
                    throw new ObjectDisposedException(GetType().Name);
                }
                return progressReporters;
            }
            // Detaching from the previous collection before attaching to the new one keeps each
            // reporter subscribed once. At construction the previous value is null, so the detach
            // does nothing.
            private set
            {
                if (isDisposed)
                {
                    throw new ObjectDisposedException(GetType().Name);
                }
                DetachEventHandlers(progressReporters);
                progressReporters = value;
                AttachEventHandlers(progressReporters);
            }
        }

        public T MinValue()
        {
            // LINQ Min over an empty collection throws InvalidOperationException when T is a
            // non-nullable value type, and returns null for reference types. MaxValue behaves the
            // same way.
            return ProgressReporters.Min(x => x.Progress);
        }

        public T MaxValue()
        {
            return ProgressReporters.Max(x => x.Progress);
        }

        void DetachEventHandlers(ObservableCollection<ProgressReporter<T>> collection)
        {
            if (collection == null)
                return;

            collection.CollectionChanged -= Collection_CollectionChanged;
            foreach (var item in collection)
            {
                item.ProgressChanged -= Item_ProgressChanged;
            }
        }

        void AttachEventHandlers(ObservableCollection<ProgressReporter<T>> collection)
        {
            if (collection == null)
                return;

            collection.CollectionChanged += Collection_CollectionChanged;
            foreach (var item in collection)
            {
                item.ProgressChanged += Item_ProgressChanged;
            }
        }

        void Collection_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            var action = e.Action;
            // This isn't supported, cause Reset is not efficient, and requires full collections from the sender.
            if (action == NotifyCollectionChangedAction.Move || action == NotifyCollectionChangedAction.Replace || action == NotifyCollectionChangedAction.Reset)
            {
                throw new NotSupportedException("Only Add and Remove is supported for this collection");
            }

            // Handle Removals
            var oldItems = e.OldItems;
            // For an Add, OldItems is null and only the addition branch runs; for a Remove, only
            // the removal branch runs.
            if (oldItems != null )
            {
                foreach(var item in oldItems)
                {
                    (item as ProgressReporter<T>).ProgressChanged -= Item_ProgressChanged;
                }
            }

            // Handle Additions
            var newItems = e.NewItems;
            if( newItems != null )
            {
                foreach(var item in newItems)
                {
                    (item as ProgressReporter<T>).ProgressChanged += Item_ProgressChanged;
                }
            }

        }

        /// <summary>
        /// The sending reporter is not passed on, so listeners call MinValue or MaxValue to read
        /// the new state.
        /// </summary>
        void Item_ProgressChanged(object sender, EventArgs e)
        {
            OnProgressChanged();
        }

        bool isDisposed;
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The isDisposed check makes repeated calls do nothing. The finalizer path only sets the
        /// flag, because the handlers belong to managed objects.
        /// </summary>
        void Dispose(bool disposing)
        {
            if (isDisposed)
            {
                return;
            }
            if (disposing)
            {
                DetachEventHandlers(progressReporters);
                progressReporters = null;
                // Clearing the event releases external subscribers so this object no longer holds
                // references to them.
                ProgressChanged = null;
            }

            // From here on the ProgressReporters getter throws, so MinValue and MaxValue throw
            // ObjectDisposedException as well.
            isDisposed = true;
        }

        ~CompositeProgressReporter()
        {
            Dispose(false);
        }

    }
}
