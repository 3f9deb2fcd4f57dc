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
    /// the value of A for B; "A[0].B": item 0 of A's indexer), follows a new object when one along the path is replaced, and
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
            _names = string.IsNullOrEmpty(path) ? new string[0] : path.Replace("[", ".[").Split('.');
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
                var property = Find(value, name, out var index);
                if (property == null || !property.CanRead)
                {
                    value = null;
                    return false;
                }
                ValueType = property.PropertyType;
                value = Get(property, value, index);
            }
            return true;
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
            var property = Find(owner, _names[_names.Length - 1], out var index);
            if (property == null || !property.CanWrite)
            {
                return false;
            }
            property.SetValue(owner, property.PropertyType.MakeSafeValue(value), index);
            return true;
        }

        private void AttachFrom(int index, object owner)
        {
            for (var i = index; i < _steps.Length; i++)
            {
                _steps[i].Attach(owner);
                var property = Find(owner, _names[i], out var key);
                owner = property != null && property.CanRead ? Get(property, owner, key) : null;
            }
        }

        private void OnChanged(int index, string propertyName)
        {
            if (!string.IsNullOrEmpty(propertyName) && propertyName != _names[index])
            {
                return;
            }
            var owner = _steps[index].Owner;
            var property = Find(owner, _names[index], out var key);
            AttachFrom(index + 1, property != null && property.CanRead ? Get(property, owner, key) : null);
            _changed();
        }

        /// <summary>
        /// The owner's property of that name, or for "[key]" its indexer with the key.
        /// </summary>
        private static System.Reflection.PropertyInfo Find(object owner, string name, out object[] index)
        {
            index = null;
            if (owner == null || !name.StartsWith("["))
            {
                return owner == null ? null : MvxTargetBindingFactoryRegistry.FindProperty(owner.GetType(), name);
            }
            var indexer = Array.Find(owner.GetType().GetProperties(), p => p.GetIndexParameters().Length == 1);
            if (indexer != null)
            {
                index = new[] { Convert.ChangeType(name.Trim('[', ']'), indexer.GetIndexParameters()[0].ParameterType, System.Globalization.CultureInfo.InvariantCulture) };
            }
            return indexer;
        }

        /// <summary>
        /// The property's value; an item the indexer does not hold (yet) is none.
        /// </summary>
        private static object Get(System.Reflection.PropertyInfo property, object owner, object[] index)
        {
            try
            {
                return property.GetValue(owner, index);
            }
            catch (System.Reflection.TargetInvocationException) when (index != null)
            {
                return null;
            }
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
