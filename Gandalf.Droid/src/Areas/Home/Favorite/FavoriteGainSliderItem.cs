/*
 * Stacks a dB value label, a gain slider and a title label vertically, and binds them to a
 * GainInfoViewModel once a data context arrives. Initialize creates the children before
 * LayoutViews and Bind run, because both of those read the child fields.
 */
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Gandalf.Droid.Extensions;
using Gandalf.Droid.Shared.TalriVia;
using Gandalf.Droid.Shared.ViewControls;
using Gandalf.ViewModels.Favorites;
using MvvmCross.Binding.BindingContext;

namespace Gandalf.Droid.Areas.Home.Favorite
{
    [Register("gandalf.droid.areas.home.favorite.FavoriteGainSliderItem")]
    public class FavoriteGainSliderItem : BindableLinearLayout
    {
        LabelControl _value;
        FavoriteGainSlider _slider;
        LabelControl _label;

        public FavoriteGainSliderItem(Context context) : base(context)
        {
            Initialize();
        }

        public FavoriteGainSliderItem(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize();
        }

        private void Initialize()
        {
            Orientation = Orientation.Vertical;
            // The order of adding sets the top-to-bottom order, so the value label sits above the
            // slider and the title below it.
            _value = this.InitAndAdd<LabelControl>();
            _slider = this.InitAndAdd<FavoriteGainSlider>();
            _label = this.InitAndAdd<LabelControl>();

            LayoutViews();
            Bind();
        }

        private void LayoutViews()
        {
            var titleLayout = new LinearLayout.LayoutParams(
                ViewGroup.LayoutParams.WrapContent,
                ViewGroup.LayoutParams.WrapContent);
            titleLayout.Gravity = GravityFlags.CenterHorizontal;
            // One LayoutParams instance is shared by both labels, so any later change to it
            // affects both.
            _value.LayoutParameters = titleLayout;
            _label.LayoutParameters = titleLayout;

            var sliderLayout = new LinearLayout.LayoutParams(
                Context.GetPxValue(10),
                Context.GetPxValue(80));
            sliderLayout.Gravity = GravityFlags.Center;
            _slider.LayoutParameters = sliderLayout;
        }

        private void Bind()
        {
            // DelayBind defers this block until a DataContext is assigned, so the bindings are
            // built against the actual view model rather than at construction.
            this.DelayBind(() =>
            {
                var set = this.CreateBindingSet<FavoriteGainSliderItem, GainInfoViewModel>();

                set.Bind(_value)
                .To(vm => vm.DbLabel);

                // No For is given, so the slider's default binding target receives Slider.
                set.Bind(_slider)
                .To(vm => vm.Slider);

                set.Bind(_label)
                .To(vm => vm.TitleLabel);

                set.Apply();
            });
        }
    }
}
