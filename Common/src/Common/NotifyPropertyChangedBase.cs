using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using Common.Logging;

namespace Common
{
    /// <summary>
    /// Base of the observable model objects. Between <see cref="BeginUpdating"/> and the matching
    /// <see cref="EndUpdating"/> the notifications of every object are held back, and each
    /// property that changed is reported once when the outermost update ends.
    /// </summary>
    public abstract class NotifyPropertyChangedBase : INotifyPropertyChanged
    {
        private static readonly object Sync = new object();
        private static int _updating;
        private static readonly List<KeyValuePair<NotifyPropertyChangedBase, string>> Pending =
            new List<KeyValuePair<NotifyPropertyChangedBase, string>>();

        public event PropertyChangedEventHandler PropertyChanged;

        public static void BeginUpdating()
        {
            lock (Sync)
            {
                _updating++;
            }
        }

        public static void EndUpdating()
        {
            List<KeyValuePair<NotifyPropertyChangedBase, string>> held;
            lock (Sync)
            {
                if (_updating == 0 || --_updating > 0)
                {
                    return;
                }
                held = new List<KeyValuePair<NotifyPropertyChangedBase, string>>(Pending);
                Pending.Clear();
            }
            foreach (var change in held)
            {
                change.Key.PropertyChanged?.Invoke(change.Key, new PropertyChangedEventArgs(change.Value));
            }
        }

        protected void RaisePropertyChanged<T>(Expression<Func<T>> property)
        {
            RaisePropertyChanged(PropertyUtility.GetPropertyName(property));
        }

        /// <summary>
        /// The logger that traces this object's changes; none unless a subclass gives one.
        /// </summary>
        protected virtual ILogger Log() => null;

        /// <summary>
        /// Names this object in the trace of its changes.
        /// </summary>
        protected virtual string LogIdentifier() => GetType().Name;

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            Log()?.Trace("{0}: {1} changed", LogIdentifier(), propertyName);
            lock (Sync)
            {
                if (_updating > 0)
                {
                    var change = new KeyValuePair<NotifyPropertyChangedBase, string>(this, propertyName);
                    if (!Pending.Contains(change))
                    {
                        Pending.Add(change);
                    }
                    return;
                }
            }
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Stores the value and raises the change when it differs from the stored one.
        /// </summary>
        protected bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(storage, value))
            {
                return false;
            }
            storage = value;
            RaisePropertyChanged(propertyName);
            return true;
        }
    }
}
