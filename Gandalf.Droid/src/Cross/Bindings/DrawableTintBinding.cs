/*
 * Tints a view's background drawable with a bound color, one way from view model to view, through
 * the TintBackgroundDrawable extension.
 */
using System;
using Android.Support.V7.Widget;
using Android.Widget;
using Android.Views;
using Gandalf.Droid.Extensions;
using MvvmCross.Binding;
using MvvmCross.Binding.Droid.Target;
using Android.Graphics;

namespace Gandalf.Droid.Cross.Bindings
{
    public class DrawableTintBinding : MvxAndroidTargetBinding
    {
        readonly View View;
        public DrawableTintBinding(View view) : base(view)
        {
            View = view;
        }
        /// <summary>
        /// Overrides SetValue without calling the base, so the work happens here directly and
        /// SetValueImpl stays empty; a null value leaves the current tint as it is.
        /// </summary>
        public override void SetValue(object value)
        {
            if (value != null)
                View.TintBackgroundDrawable((Color)value);
        }

        protected override void SetValueImpl(object target, object value)
        {
        }

        public override Type TargetType => typeof(ImageView);

        public override MvxBindingMode DefaultMode => MvxBindingMode.OneWay;

        protected override void Dispose(bool isDisposing)
        {
            base.Dispose(isDisposing);
        }
    }
}
