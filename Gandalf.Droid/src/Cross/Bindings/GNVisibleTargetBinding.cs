/*
 * Shows or hides any View from a bound value converted to a boolean.
 */
using System;
using Android.Views;
using MvvmCross.Binding;
using MvvmCross.Binding.Droid.Target;
using MvvmCross.Binding.ExtensionMethods;

namespace Gandalf.Droid.Cross.Bindings
{
    public class GNVisibleTargetBinding : MvxAndroidTargetBinding
    {
        public GNVisibleTargetBinding(object target) : base(target)
        {

        }
        public override System.Type TargetType => typeof(bool);
        protected override void SetValueImpl(object target, object value)
        {
            var view = target as View;
            if (view != null)
            {
                // False gives Invisible, not Gone, so the hidden view still keeps its space in the
                // layout; targets that are not Views are ignored.
                view.Visibility = value.ConvertToBoolean() ? ViewStates.Visible : ViewStates.Invisible;
            }
        }
    }
}
