using Android.Graphics;
using MvvmCross.Binding.Binders;
using MvvmCross.Binding.Droid;
using Gandalf.Droid.Cross.Converters;

namespace Gandalf.Droid.Cross
{
    public class GandalfBindingBuilder : MvxAndroidBindingBuilder
    {
        /// <summary>
        /// The base converters go in first. This one lets bindings assign a GNColor to an Android
        /// Color property without naming a converter.
        /// </summary>
        protected override void FillAutoValueConverters(IMvxAutoValueConverters autoValueConverters)
        {
            base.FillAutoValueConverters(autoValueConverters);
            autoValueConverters.Register(typeof(GNColor), typeof(Color), new DroidColorFromColorValueConverter());
        }
    }
}
