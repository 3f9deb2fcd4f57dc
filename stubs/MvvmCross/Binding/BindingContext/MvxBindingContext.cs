// Stand-in for MvvmCross 5.1 (not served): the data context of a view and the bindings made on it.
using System;
using System.Collections.Generic;
using System.Linq;
using MvvmCross.Platform.Core;

namespace MvvmCross.Binding.BindingContext
{
    public interface IMvxBindingContext : IMvxDataConsumer
    {
        event EventHandler DataContextChanged;

        /// <summary>
        /// Runs the action when the data context is next set.
        /// </summary>
        void DelayBind(Action action);

        void RegisterBinding(object target, IMvxUpdateableBinding binding);

        void ClearBindings(object target);

        void ClearAllBindings();
    }

    public interface IMvxBindingContextOwner
    {
        IMvxBindingContext BindingContext { get; set; }
    }

    /// <summary>
    /// Setting the data context hands it to every registered binding, then runs the actions put
    /// off with DelayBind (once each), then raises DataContextChanged.
    /// </summary>
    public class MvxBindingContext : IMvxBindingContext, IDisposable
    {
        private readonly List<KeyValuePair<object, IMvxUpdateableBinding>> _bindings = new List<KeyValuePair<object, IMvxUpdateableBinding>>();
        private readonly List<Action> _delayedActions = new List<Action>();
        private object _dataContext;

        public MvxBindingContext(object dataContext = null)
        {
            _dataContext = dataContext;
        }

        public event EventHandler DataContextChanged;

        public object DataContext
        {
            get => _dataContext;
            set
            {
                _dataContext = value;
                foreach (var binding in _bindings.ToList())
                {
                    binding.Value.DataContext = value;
                }
                var actions = _delayedActions.ToList();
                _delayedActions.Clear();
                foreach (var action in actions)
                {
                    action();
                }
                DataContextChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public void DelayBind(Action action)
        {
            _delayedActions.Add(action);
        }

        public void RegisterBinding(object target, IMvxUpdateableBinding binding)
        {
            _bindings.Add(new KeyValuePair<object, IMvxUpdateableBinding>(target, binding));
        }

        public void ClearBindings(object target)
        {
            foreach (var binding in _bindings.Where(b => ReferenceEquals(b.Key, target)).ToList())
            {
                _bindings.Remove(binding);
                binding.Value.Dispose();
            }
        }

        public void ClearAllBindings()
        {
            var bindings = _bindings.ToList();
            _bindings.Clear();
            foreach (var binding in bindings)
            {
                binding.Value.Dispose();
            }
        }

        public void Dispose()
        {
            ClearAllBindings();
            _delayedActions.Clear();
        }
    }

    /// <summary>
    /// A binding context for code that builds its bindings in tasks; it binds as the plain one.
    /// </summary>
    public class MvxTaskBasedBindingContext : MvxBindingContext
    {
    }
}
