// Stand-in for MvvmCross 5.1 (not served): property change notification raised on the main thread.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using MvvmCross.Platform.Core;

namespace MvvmCross.Core.ViewModels
{
    public interface IMvxNotifyPropertyChanged : INotifyPropertyChanged
    {
        void RaisePropertyChanged(string whichProperty);
    }

    public abstract class MvxMainThreadDispatchingObject
    {
        /// <summary>
        /// Hands the action to the platform's main-thread dispatcher; without one (no platform
        /// set up) it runs at once on the calling thread.
        /// </summary>
        protected void InvokeOnMainThread(Action action)
        {
            var dispatcher = MvxSingleton<IMvxMainThreadDispatcher>.Instance;
            if (dispatcher == null)
            {
                action();
                return;
            }
            dispatcher.RequestMainThreadAction(action);
        }
    }

    public abstract class MvxNotifyPropertyChanged : MvxMainThreadDispatchingObject, IMvxNotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public void RaisePropertyChanged<T>(Expression<Func<T>> property)
        {
            var member = (property.Body as MemberExpression)
                ?? (property.Body as UnaryExpression)?.Operand as MemberExpression;
            if (member == null)
            {
                throw new ArgumentException("Expression must name a property", nameof(property));
            }
            RaisePropertyChanged(member.Member.Name);
        }

        public void RaisePropertyChanged([CallerMemberName] string whichProperty = "")
        {
            RaisePropertyChanged(new PropertyChangedEventArgs(whichProperty));
        }

        /// <summary>
        /// An empty property name tells listeners that every property may have changed.
        /// </summary>
        public void RaiseAllPropertiesChanged()
        {
            RaisePropertyChanged(new PropertyChangedEventArgs(string.Empty));
        }

        public void RaisePropertyChanged(PropertyChangedEventArgs changedArgs)
        {
            InvokeOnMainThread(() => PropertyChanged?.Invoke(this, changedArgs));
        }

        /// <summary>
        /// Stores the value and raises PropertyChanged when it differs from the stored one.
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
