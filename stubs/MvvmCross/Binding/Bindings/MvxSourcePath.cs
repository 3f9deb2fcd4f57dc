// Stand-in for MvvmCross 5.1 (not served): follows a property path of the data context.
using System;
using System.ComponentModel;
using MvvmCross.Binding.Bindings.Target.Construction;
using MvvmCross.Binding.ExtensionMethods;
using MvvmCross.Platform.WeakSubscription;

namespace MvvmCross.Binding.Bindings
{
    /// <summary>
    /// Listens to PropertyChanged of each object along the path ("A.B": the data context for A,
    /// the value of A for B), follows a new object when one along the path is replaced, and
    /// reports every change of the path's value. Subscriptions are weak: the path does not keep
    /// the view alive through the view model.
    /// </summary>
    internal sealed class MvxSourcePath : IDisposable
    {
        private readonly string[] _names;
        private readonly Step[] _steps;
        private readonly Action _changed;

        public MvxSourcePath(string path, Action changed)
        {
            _names = string.IsNullOrEmpty(path) ? new string[0] : path.Split('.');
            _steps = new Step[_names.Length];
            for (var i = 0; i < _steps.Length; i++)
            {
                _steps[i] = new Step(this, i);
            }
            _changed = changed;
        }

        public object Root { get; private set; }

        /// <summary>
        /// The type the path's last property declares, when the path reaches it.
        /// </summary>
        public Type ValueType { get; private set; }

        public void Attach(object root)
        {
            Root = root;
            AttachFrom(0, root);
        }

        public bool TryGetValue(out object value)
        {
            value = Root;
            ValueType = Root?.GetType();
            foreach (var name in _names)
            {
                if (!TryRead(value, name, out value, out var type))
                {
                    return false;
                }
                ValueType = type;
            }
            return true;
        }

        /// <summary>
        /// The named property of the owner; "Items[0]" is the item at 0 of its Items list (null
        /// while the list is shorter).
        /// </summary>
        private static bool TryRead(object owner, string name, out object value, out Type type)
        {
            var bracket = name.IndexOf('[');
            var property = owner == null ? null : MvxTargetBindingFactoryRegistry.FindProperty(owner.GetType(), bracket < 0 ? name : name.Substring(0, bracket));
            value = property != null && property.CanRead ? property.GetValue(owner) : null;
            type = property?.PropertyType;
            if (bracket >= 0 && value is System.Collections.IList list)
            {
                var index = int.Parse(name.Substring(bracket + 1, name.Length - bracket - 2));
                value = index < list.Count ? list[index] : null;
                type = value?.GetType() ?? typeof(object);
            }
            return property != null && property.CanRead;
        }

        /// <summary>
        /// Writes the path's last property on the object that holds it.
        /// </summary>
        public bool TrySetValue(object value)
        {
            if (_names.Length == 0)
            {
                return false;
            }
            var owner = _steps[_names.Length - 1].Owner;
            var property = owner == null ? null : MvxTargetBindingFactoryRegistry.FindProperty(owner.GetType(), _names[_names.Length - 1]);
            if (property == null || !property.CanWrite)
            {
                return false;
            }
            property.SetValue(owner, property.PropertyType.MakeSafeValue(value));
            return true;
        }

        private void AttachFrom(int index, object owner)
        {
            for (var i = index; i < _steps.Length; i++)
            {
                _steps[i].Attach(owner);
                TryRead(owner, _names[i], out owner, out _);
            }
        }

        private void OnChanged(int index, string propertyName)
        {
            if (!string.IsNullOrEmpty(propertyName) && propertyName != _names[index].Split('[')[0])
            {
                return;
            }
            TryRead(_steps[index].Owner, _names[index], out var value, out _);
            AttachFrom(index + 1, value);
            _changed();
        }

        public void Dispose()
        {
            foreach (var step in _steps)
            {
                step.Attach(null);
            }
        }

        private sealed class Step
        {
            private readonly MvxSourcePath _path;
            private readonly int _index;
            private WeakReference _owner;
            private IDisposable _subscription;

            public Step(MvxSourcePath path, int index)
            {
                _path = path;
                _index = index;
            }

            public object Owner => _owner?.Target;

            public void Attach(object owner)
            {
                _subscription?.Dispose();
                _subscription = null;
                _owner = owner == null ? null : new WeakReference(owner);
                if (owner is INotifyPropertyChanged notifying)
                {
                    _subscription = notifying.WeakSubscribe(OnPropertyChanged);
                }
            }

            private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                _path.OnChanged(_index, e.PropertyName);
            }
        }
    }
}
