/*
 * Binds an amplitude favorite row to its view model. The title and value text come from two label
 * properties, and the slider gets the Amplitude object as its own data context. Construction and
 * binding setup come from the base control; this class only chooses which properties feed which
 * inherited view.
 */
using Gandalf.Droid.Shared.ViewControls.TSG;
using MvvmCross.Droid.Support.V7.RecyclerView;
using Android.Content;
using Android.Util;
using Gandalf.Droid.Shared.ViewControls;
using Gandalf.ViewModels.Favorites;

namespace Gandalf.Droid.Areas.Home.Favorite
{
	public class FavoriteTSGAmplitude : FavoriteLabelValueControl<TSGAmplitudeModulation, TSGFavoriteDetailsViewModel>
    {

        public FavoriteTSGAmplitude(Context context) : base(context)
        {
        }

        public FavoriteTSGAmplitude(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public FavoriteTSGAmplitude(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
        }

        /// <summary>
        /// Only adds bindings to the set passed in. The inherited _title, _value and _slider views
        /// are filled by this set.
        /// </summary>
        protected override void OnSetupBindings(MvvmCross.Binding.BindingContext.MvxFluentBindingDescriptionSet<FavoriteLabelValueControl<TSGAmplitudeModulation, TSGFavoriteDetailsViewModel>, TSGFavoriteDetailsViewModel> set)
        {
            set.Bind(_title).To(m => m.AmplitudeLabel);
            set.Bind(_value).To(m => m.AmplitudeValueLabel);

            // The slider's DataContext is bound rather than a value property, so the slider's own
            // bindings resolve against the Amplitude object.
            set.Bind(_slider).For(m => m.DataContext).To(m => m.Amplitude);
        }
    }
}
