/*
 * Binds a color one way onto a CardView, replacing the card's whole background with a plain
 * ColorDrawable of that color.
 */
using System;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Support.V7.Widget;
using MvvmCross.Binding;
using MvvmCross.Binding.Droid.Target;

namespace Gandalf.Droid.Cross.Bindings
{
    public class CardBackGroundColorBinding : MvxAndroidTargetBinding
    {
        public CardBackGroundColorBinding(CardView cardView) : base(cardView)
        {
        }

        protected override void SetValueImpl(object target, object value)
        {
            var myCard = (CardView) target;
            
            // The value must unbox as an Android Color; any other type throws at the cast.
            myCard.Background = new ColorDrawable((Color) value);
        }

        public override Type TargetType => typeof(Color);
        public override MvxBindingMode DefaultMode => MvxBindingMode.OneWay;
    }
}
