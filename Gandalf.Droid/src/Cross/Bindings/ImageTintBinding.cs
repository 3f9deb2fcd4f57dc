/*
 * Tints an ImageView's image with a bound Color one way, through the TintImage extension.
 */
using System;
using Android.Graphics;
using Android.Widget;
using Gandalf.Droid.Extensions;
using MvvmCross.Binding;
using MvvmCross.Binding.Droid.Target;

namespace Gandalf.Droid.Cross.Bindings
{
    public class ImageTintBinding : MvxAndroidTargetBinding
    {
        public ImageTintBinding(ImageView imageView) : base(imageView)
        {
        }

        protected override void SetValueImpl(object target, object value)
        {
            // The target must be an ImageView and the value an Android Color; either wrong type
            // throws at its cast.
            var imageView = (ImageView) target;
            imageView.TintImage((Color) value);
        }

        public override Type TargetType => typeof(Color);
        public override MvxBindingMode DefaultMode => MvxBindingMode.OneWay;
    }
}
