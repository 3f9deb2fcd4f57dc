/*
 * A one-way MvvmCross target binding that takes a string from the view model and sets it as the
 * test identifier of an Android view.
 */
using System;
using Android.Views;
using MvvmCross.Binding;
using MvvmCross.Binding.Droid.Target;
using Gandalf.Droid.Extensions;

namespace Gandalf.Droid
{
    public class UITestIDBinding : MvxAndroidTargetBinding
    {
        public UITestIDBinding(View target) : base(target)
        {
        }

        public override Type TargetType
        {
            get { return typeof(string); }
        }

        public override MvxBindingMode DefaultMode
        {
            get { return MvxBindingMode.OneWay; }
        }

        protected override void SetValueImpl(object target, object value)
        {
            var viewTarget = target as View;
            var textValue = value as string;

            // Null or non-string values are ignored, so any identifier already on the view stays.
            if (viewTarget != null && textValue != null)
            {
                viewTarget.SetTestIdentifier(textValue);
            }
        }
    }
}
