// Stand-in for MvvmCross 5.1 (not served): binding to a view's property or event found by name.
using System;
using System.Reflection;
using System.Windows.Input;
using MvvmCross.Binding.Attributes;

namespace MvvmCross.Binding.Bindings.Target
{
    /// <summary>
    /// Sets the named property. When the view has an event named after the property plus
    /// "Changed", the binding listens to it and is two-way by default.
    /// </summary>
    public class MvxPropertyInfoTargetBinding : MvxConvertingTargetBinding
    {
        private readonly PropertyInfo _property;
        private readonly EventInfo _changedEvent;
        private Delegate _handler;

        public MvxPropertyInfoTargetBinding(object target, PropertyInfo targetPropertyInfo)
            : base(target)
        {
            _property = targetPropertyInfo;
            _changedEvent = target.GetType().GetEvent(targetPropertyInfo.Name + "Changed");
        }

        public override Type TargetType => _property.PropertyType;

        public override MvxBindingMode DefaultMode => _changedEvent == null ? MvxBindingMode.OneWay : MvxBindingMode.TwoWay;

        protected override void SetValueImpl(object target, object value)
        {
            if (_property.CanWrite)
            {
                _property.SetValue(target, value);
            }
        }

        public override void SubscribeToEvents()
        {
            var target = Target;
            if (_changedEvent == null || target == null || _handler != null)
            {
                return;
            }
            _handler = MvxEventHandlers.Create(_changedEvent, this, typeof(MvxPropertyInfoTargetBinding), nameof(OnTargetChanged));
            _changedEvent.AddEventHandler(target, _handler);
        }

        private void OnTargetChanged(object sender, EventArgs e)
        {
            var target = Target;
            if (target != null && _property.CanRead)
            {
                FireValueChanged(_property.GetValue(target));
            }
        }

        protected override void Dispose(bool isDisposing)
        {
            var target = Target;
            if (isDisposing && target != null)
            {
                if (_handler != null)
                {
                    _changedEvent.RemoveEventHandler(target, _handler);
                    _handler = null;
                }
                if (_property.CanWrite && !_property.PropertyType.IsValueType
                    && _property.GetCustomAttribute<MvxSetToNullAfterBindingAttribute>(true) != null)
                {
                    _property.SetValue(target, null);
                }
            }
            base.Dispose(isDisposing);
        }
    }

    /// <summary>
    /// Binds a command to a view event: each time the event fires, the command runs if it can.
    /// </summary>
    public class MvxEventHandlerEventInfoTargetBinding : MvxTargetBinding
    {
        private readonly EventInfo _event;
        private readonly Delegate _handler;
        private ICommand _command;

        public MvxEventHandlerEventInfoTargetBinding(object target, EventInfo targetEventInfo)
            : base(target)
        {
            _event = targetEventInfo;
            _handler = MvxEventHandlers.Create(targetEventInfo, this, typeof(MvxEventHandlerEventInfoTargetBinding), nameof(OnEvent));
            _event.AddEventHandler(target, _handler);
        }

        public override Type TargetType => typeof(ICommand);

        public override void SetValue(object value)
        {
            _command = value as ICommand;
        }

        private void OnEvent(object sender, EventArgs e)
        {
            var command = _command;
            if (command != null && command.CanExecute(null))
            {
                command.Execute(null);
            }
        }

        protected override void Dispose(bool isDisposing)
        {
            var target = Target;
            if (isDisposing && target != null)
            {
                _event.RemoveEventHandler(target, _handler);
            }
            base.Dispose(isDisposing);
        }
    }

    internal static class MvxEventHandlers
    {
        /// <summary>
        /// Whether the event's handler type takes (object sender, some EventArgs e).
        /// </summary>
        public static bool CanHandle(EventInfo eventInfo)
        {
            var parameters = eventInfo.EventHandlerType?.GetMethod("Invoke")?.GetParameters();
            return parameters != null && parameters.Length == 2 && parameters[0].ParameterType == typeof(object)
                   && typeof(EventArgs).IsAssignableFrom(parameters[1].ParameterType);
        }

        /// <summary>
        /// A delegate of the event's own handler type (EventHandler, EventHandler&lt;T&gt;, …) that
        /// calls the listener's instance method (object sender, EventArgs e) declared on declaringType.
        /// </summary>
        public static Delegate Create(EventInfo eventInfo, object listener, Type declaringType, string methodName)
        {
            var method = declaringType.GetMethod(methodName, BindingFlags.Instance | BindingFlags.NonPublic);
            return Delegate.CreateDelegate(eventInfo.EventHandlerType, listener, method);
        }
    }
}
