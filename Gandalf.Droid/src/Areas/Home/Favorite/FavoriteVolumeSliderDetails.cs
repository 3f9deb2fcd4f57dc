/*
 * Lays out one labelled horizontal slider row in a RelativeLayout: a side label, a value label at
 * the right and the slider beneath the label. All three, plus the row's visibility, are bound to
 * an AdvancedFeatureSliderViewModel once a data context is set. The side label is the anchor that
 * the other two children position themselves against.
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
using MvvmCross.Binding;
using MvvmCross.Binding.BindingContext;

namespace Gandalf.Droid.Areas.Home.Favorite
{
    [Register("gandalf.droid.areas.home.favorite.FavoriteVolumeSliderDetails")]
    public class FavoriteVolumeSliderDetails : GNRelativeLayout<AdvancedFeatureSliderViewModel>
    {
        LabelControl _sideLabel;
        LabelControl _valueLabel;
        FavoriteHorizontalSlider _slider;

        public FavoriteVolumeSliderDetails(Context context) : base(context)
        {
            Initialize();
        }

        public FavoriteVolumeSliderDetails(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize();
        }

        private void Initialize()
        {
            // The id is needed because the AlignTop, Below and AlignLeft rules in LayoutViews
            // refer to _sideLabel.Id.
            _sideLabel = this.InitAndAdd<LabelControl>(Resource.Id.favorite_volume_side_label);
            _valueLabel = this.InitAndAdd<LabelControl>();
            _slider = this.InitAndAdd<FavoriteHorizontalSlider>();

            LayoutViews();
            Bind();
        }

        private void LayoutViews()
        {
            var labelLayout = new LayoutParams(
                ViewGroup.LayoutParams.WrapContent,
                ViewGroup.LayoutParams.WrapContent);
            // This 74 dp margin also indents the slider, because the slider aligns its left edge
            // with this label.
            labelLayout.LeftMargin = Context.GetPxValue(74);
            labelLayout.TopMargin = Context.GetPxValue(4);
            _sideLabel.LayoutParameters = labelLayout;

            var valueLayout = new LayoutParams(
                ViewGroup.LayoutParams.WrapContent,
                ViewGroup.LayoutParams.WrapContent);
            valueLayout.AddRule(LayoutRules.AlignParentRight);
            // The value label sits at the parent's right edge, level with the top of the side
            // label.
            valueLayout.AddRule(LayoutRules.AlignTop, _sideLabel.Id);
            _valueLabel.LayoutParameters = valueLayout;

            var sliderLayout = new LayoutParams(
                ViewGroup.LayoutParams.MatchParent,
                Context.GetPxValue(10));
            sliderLayout.AddRule(LayoutRules.Below, _sideLabel.Id);
            sliderLayout.AddRule(LayoutRules.AlignLeft, _sideLabel.Id);
            _slider.LayoutParameters = sliderLayout;
        }

        private void Bind()
        {
            this.DelayBind(() =>
            {
                var set = this.CreateBindingSet<FavoriteVolumeSliderDetails, AdvancedFeatureSliderViewModel>();

                set.Bind(_slider)
                .To(vm => vm.AdvFeatureSlider);

                set.Bind(_valueLabel)
                .To(vm => vm.FeatureValue);

                set.Bind(_sideLabel)
                .To(vm => vm.TitleLabel);

                // Bind() without a target binds the row itself. Hidden passes through the
                // InvertedVisibility converter into Visibility, so it hides the whole row, not
                // only the slider.
                set.Bind()
                .For(nameof(Visibility))
                .To(vm => vm.Hidden)
                .WithConversion("InvertedVisibility");

                set.Apply();
            });
        }
    }
}
