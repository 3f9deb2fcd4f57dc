/*
 * Shows one read-only slider row of a favorite: a title label, a value label and a
 * FavoriteSoundEnhancerSlider, all bound to a StepIndicator view model through the shared
 * label/value base control. This class only adds the bindings and a shorter slider height.
 */
using Android.Content;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using Gandalf.Droid.Extensions;
using Gandalf.Droid.Shared.TalriVia;
using Gandalf.Droid.Shared.ViewControls;
using Gandalf.ViewModels.Common;
using MvvmCross.Binding.BindingContext;

namespace Gandalf.Droid.Areas.Home.Favorite
{
    public class FavoriteSoundEnhancerSliderView : FavoriteLabelValueControl<FavoriteSoundEnhancerSlider, StepIndicator>
    {
        public FavoriteSoundEnhancerSliderView(Context context) : base(context)
        {
        }

        public FavoriteSoundEnhancerSliderView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public FavoriteSoundEnhancerSliderView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
        }

        /// <summary>
        /// The slider height is 10 converted by GetPxValue, instead of the base class's
        /// MatchParent.
        /// </summary>
        internal override int HeightParam => this.Context.GetPxValue(10);

        protected override void OnSetupBindings(MvxFluentBindingDescriptionSet<FavoriteLabelValueControl<FavoriteSoundEnhancerSlider, StepIndicator>, StepIndicator> set)
        {
            set.Bind(_title).To(vm => vm.Title);
            set.Bind(_value).To(vm => vm.ValueTitle);
            set.Bind(_slider).To(vm => vm);
            // Binds the whole row's "Visible" property, so the view model can hide the row.
            set.Bind().For("Visible").To(vm => vm.Visible);
        }
    }
}
