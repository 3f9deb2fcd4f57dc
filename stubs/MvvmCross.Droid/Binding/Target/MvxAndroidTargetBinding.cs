// Stand-in for MvvmCross 5.1 (not served): target bindings on Android views.
using System;
using Android.Views;
using Android.Widget;
using MvvmCross.Binding.Bindings.Target;
using MvvmCross.Binding.ExtensionMethods;

namespace MvvmCross.Binding.Droid.Target
{
    public abstract class MvxAndroidTargetBinding : MvxConvertingTargetBinding
    {
        protected MvxAndroidTargetBinding(object target)
            : base(target)
        {
        }
    }

    /// <summary>
    /// "Click" of a view: a click runs the command when it can execute; the view is enabled
    /// while the command can execute (never without a command).
    /// </summary>
    public class MvxViewClickBinding : MvxAndroidTargetBinding
    {
        private System.Windows.Input.ICommand _command;

        public MvxViewClickBinding(View view)
            : base(view)
        {
            view.Click += OnClick;
        }

        public override Type TargetType => typeof(System.Windows.Input.ICommand);

        public override MvxBindingMode DefaultMode => MvxBindingMode.OneWay;

        protected override void SetValueImpl(object target, object value)
        {
            if (_command != null)
            {
                _command.CanExecuteChanged -= OnCanExecuteChanged;
            }
            _command = value as System.Windows.Input.ICommand;
            if (_command != null)
            {
                // The command's CanExecuteChanged is held here as an ordinary event subscription,
                // so the command keeps this binding reachable until the next value or Dispose;
                // MvvmCross subscribes through a weak subscription instead.
                _command.CanExecuteChanged += OnCanExecuteChanged;
            }
            OnCanExecuteChanged(this, EventArgs.Empty);
        }

        private void OnClick(object sender, EventArgs e)
        {
            var command = _command;
            if (command != null && command.CanExecute(null))
            {
                command.Execute(null);
            }
        }

        private void OnCanExecuteChanged(object sender, EventArgs e)
        {
            if (Target is View view)
            {
                view.Enabled = _command?.CanExecute(null) == true;
            }
        }

        protected override void Dispose(bool isDisposing)
        {
            if (isDisposing)
            {
                if (Target is View view)
                {
                    view.Click -= OnClick;
                }
                if (_command != null)
                {
                    _command.CanExecuteChanged -= OnCanExecuteChanged;
                }
            }
            base.Dispose(isDisposing);
        }
    }

    /// <summary>
    /// "Visible": a true value shows the view, any other makes it Gone; "Hidden" the other way
    /// round.
    /// </summary>
    public class MvxViewVisibleBinding : MvxAndroidTargetBinding
    {
        private readonly bool _hidden;

        public MvxViewVisibleBinding(View target, bool hidden = false)
            : base(target)
        {
            _hidden = hidden;
        }

        public override Type TargetType => typeof(bool);

        protected override void SetValueImpl(object target, object value)
        {
            ((View)target).Visibility = value.ConvertToBoolean() != _hidden ? ViewStates.Visible : ViewStates.Gone;
        }
    }

    /// <summary>
    /// "Checked" of a compound button (switch, check box): two-way by default; a change the
    /// user makes goes back to the source.
    /// </summary>
    public class MvxCompoundButtonCheckedTargetBinding : MvxAndroidTargetBinding
    {
        private bool _subscribed;

        public MvxCompoundButtonCheckedTargetBinding(CompoundButton target)
            : base(target)
        {
        }

        public override Type TargetType => typeof(bool);

        public override MvxBindingMode DefaultMode => MvxBindingMode.TwoWay;

        protected override void SetValueImpl(object target, object value)
        {
            ((CompoundButton)target).Checked = (bool)value;
        }

        public override void SubscribeToEvents()
        {
            if (Target is CompoundButton button && !_subscribed)
            {
                button.CheckedChange += OnCheckedChange;
                _subscribed = true;
            }
        }

        private void OnCheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            FireValueChanged(e.IsChecked);
        }

        protected override void Dispose(bool isDisposing)
        {
            if (isDisposing && _subscribed && Target is CompoundButton button)
            {
                button.CheckedChange -= OnCheckedChange;
                _subscribed = false;
            }
            base.Dispose(isDisposing);
        }
    }
}
