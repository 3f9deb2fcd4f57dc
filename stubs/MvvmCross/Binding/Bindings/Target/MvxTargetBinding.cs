// Stand-in for MvvmCross 5.1 (not served): the view side of a binding.
using System;
using MvvmCross.Binding.ExtensionMethods;
using MvvmCross.Platform.Platform;

namespace MvvmCross.Binding.Bindings.Target
{
    public class MvxTargetChangedEventArgs : EventArgs
    {
        public MvxTargetChangedEventArgs(object value)
        {
            Value = value;
        }

        public object Value { get; }
    }

    public interface IMvxTargetBinding : IMvxBinding
    {
        Type TargetType { get; }

        MvxBindingMode DefaultMode { get; }

        void SetValue(object value);

        /// <summary>
        /// Starts listening to the view, so that ValueChanged reports what the user changes.
        /// </summary>
        void SubscribeToEvents();

        event EventHandler<MvxTargetChangedEventArgs> ValueChanged;
    }

    /// <summary>
    /// Holds its view weakly: a binding does not keep a view alive.
    /// </summary>
    public abstract class MvxTargetBinding : MvxBinding, IMvxTargetBinding
    {
        private readonly WeakReference _target;

        protected MvxTargetBinding(object target)
        {
            _target = new WeakReference(target);
        }

        protected object Target => _target.Target;

        public abstract Type TargetType { get; }

        public virtual MvxBindingMode DefaultMode => MvxBindingMode.OneWay;

        public abstract void SetValue(object value);

        public virtual void SubscribeToEvents()
        {
        }

        public event EventHandler<MvxTargetChangedEventArgs> ValueChanged;

        protected virtual void FireValueChanged(object newValue)
        {
            ValueChanged?.Invoke(this, new MvxTargetChangedEventArgs(newValue));
        }
    }

    /// <summary>
    /// Converts each value to TargetType before SetValueImpl puts it on the view; while it does,
    /// changes the view reports are not handed back to the source.
    /// </summary>
    public abstract class MvxConvertingTargetBinding : MvxTargetBinding
    {
        private bool _isUpdatingTarget;

        protected MvxConvertingTargetBinding(object target)
            : base(target)
        {
        }

        public override void SetValue(object value)
        {
            var target = Target;
            if (target == null)
            {
                MvxBindingTrace.Trace(MvxTraceLevel.Warning, "Binding target of {0} is gone", GetType().Name);
                return;
            }
            var safeValue = TargetType.MakeSafeValue(value);
            _isUpdatingTarget = true;
            try
            {
                SetValueImpl(target, safeValue);
            }
            finally
            {
                _isUpdatingTarget = false;
            }
        }

        protected abstract void SetValueImpl(object target, object value);

        protected override void FireValueChanged(object newValue)
        {
            if (!_isUpdatingTarget)
            {
                base.FireValueChanged(newValue);
            }
        }
    }
}
