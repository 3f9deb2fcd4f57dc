using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using MvvmCross.Core.ViewModels;
using System.ComponentModel;

namespace Gandalf
{
    public static class ObjectExtensions
    {
        /// <summary>
        /// Determines whether a PropertyChange Event should be send and raised
        /// </summary>
        /// <param name="obj">the sender of the PropertyChange-Event</param>
        /// <param name="value">the value which will be checked</param>
        /// <param name="storage">field of the PropertyChanged-Event</param>
        /// <param name="executeMethod">Action that is executed right after the PropertyChanged event is raised</param>
        /// <param name="propertyName">property name</param>
        /// <param name="eventHandler">optional: event to be raised after PropertyChanged referring to it</param>
        /// <returns>whether the PropertyChanged will be emitted</returns>
        public static bool SetProperty<T>(this object obj, ref T storage, T value, 
	        Action<T> executeMethod = null,
			[CallerMemberName] string propertyName = null, 
            EventHandler eventHandler = null)
        {
            // Compares with object.Equals, so reference types without an Equals override count as
            // changed only when a different instance is assigned.
            bool changed = SetProperty(ref storage, value);

            if (changed)
            {
                // MvvmCross view models raise the event through their own method; other
                // INotifyPropertyChanged types are handled below through reflection.
                var notifyable = obj as IMvxNotifyPropertyChanged;
                if(notifyable != null)
                    notifyable.RaisePropertyChanged(propertyName);
                else if (obj is INotifyPropertyChanged)
                {
                    // Reads the compiler-made backing field of a field-like event declared on the
                    // runtime type or one of its base classes; if no such field is found,
                    // nothing is raised.
                    FieldInfo eventField = null;
                    for (var type = obj.GetType(); type != null && eventField == null; type = type.GetTypeInfo().BaseType)
                        eventField = type.GetTypeInfo().GetDeclaredField("PropertyChanged");
                    PropertyChangedEventHandler propertyEvent =
                        eventField?.GetValue(obj) as PropertyChangedEventHandler;
                    propertyEvent?.Invoke(obj, new PropertyChangedEventArgs(propertyName));
                }

	            // Runs after the notification and gets the new value that was just stored.
	            executeMethod?.Invoke(storage);
                eventHandler?.Invoke(obj, EventArgs.Empty);
            }
            // return if setter method will be emitted
            return changed;
        }

        /// <summary>
        /// Sets a value to the field it's given and determines whether that field changed or not
        /// </summary>
        /// <param name="storage">the field that might have every type</param>
        /// <param name="value">the value to be determined whether it causes a change or not</param>
        /// <returns>if the value and stoage are unequal and changed</returns>
        private static bool SetProperty<T>(ref T storage, T value)
        {
            // Two nulls count as equal, so setting null over null gives no notification.
            if (Equals(storage, value))
            {
                return false;
            }

            storage = value;
            return true;
        }
    }
}
