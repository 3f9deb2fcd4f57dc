/*
 * Applies a bound FontStyle to a TextView one way, handing it to the SetTextStyle extension.
 */
using System;
using Android.Widget;
using Gandalf.Droid.Extensions;
using MvvmCross.Binding;
using MvvmCross.Binding.Droid.Target;

namespace Gandalf.Droid.Cross.Bindings
{
    public class FontStyleBinding : MvxAndroidTargetBinding
    {
        readonly TextView TextView;
        
        public FontStyleBinding(TextView textview) : base(textview)
        {
            TextView = textview;
        }

        /// <summary>
        /// SetValue is overridden without the base call, so SetValueImpl is not used; null keeps
        /// the current style, and a value that is not a FontStyle throws at the cast.
        /// </summary>
        public override void SetValue(object value)
        {
            if (value == null)
                return;
            
            FontStyle fs = (FontStyle)value;
            
            TextView.SetTextStyle(fs);
        }

        protected override void SetValueImpl(object target, object value)
        {
        }

        public override Type TargetType => typeof(TextView);
        public override MvxBindingMode DefaultMode => MvxBindingMode.OneWay;
    }
}
