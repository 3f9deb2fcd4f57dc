/*
 * Assigns a backing field only when the new value differs. It then raises PropertyChanged on the
 * owning object, runs an optional callback with the stored value and raises an optional event, in
 * that order. The lookup walks up base types, so a PropertyChanged field declared in a base class
 * is also found.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Model.Extensions
{
    internal static class PropertyExtensions
    {
        internal static bool SetProperty<T>(this Object obj, ref T storage, T value, Action<T> executeMethod = null, [CallerMemberName] string propertyName = null, EventHandler eventHandler = null)
        {
            var set = SetProperty(ref storage, value);

            if (set) {
                if (obj is INotifyPropertyChanged) {
                    // The delegate is read from a field named "PropertyChanged". A PropertyChanged
                    // event declared with explicit add/remove accessors has no such field, so no
                    // notification is raised for it.
                    var handler = GetField(obj, "PropertyChanged")?.GetValue(obj) as PropertyChangedEventHandler;
                    if (handler != null)
                        handler(obj, new PropertyChangedEventArgs(propertyName));
                }

                if (executeMethod != null)
                    executeMethod(storage);

                if (eventHandler != null)
                    eventHandler(obj, EventArgs.Empty);

                return true;
            }

            return false;
        }

        private static bool SetProperty<T>(ref T storage, T value)
        {
            // Object.Equals handles null on either side, so setting null over null reports no
            // change and triggers nothing.
            if (Object.Equals(storage, value))
                return false;

            storage = value;
            return true;
        }

        private static FieldInfo GetField(this Object obj, String name)
        {
            var objInfo = obj?.GetType().GetTypeInfo();
            while (objInfo != null && objInfo.GetDeclaredField(name) == null)
                objInfo = objInfo.BaseType?.GetTypeInfo();
            return objInfo?.GetDeclaredField(name);
        }
    }
}
