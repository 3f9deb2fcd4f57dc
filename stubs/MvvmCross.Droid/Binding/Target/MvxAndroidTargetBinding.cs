// Stand-in for MvvmCross 5.1 (not served): target bindings on Android views.
using System;
using Android.Views;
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
}
