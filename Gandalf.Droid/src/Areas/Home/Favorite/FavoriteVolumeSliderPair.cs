/*
 * Shows a section title above two volume slider rows, stacked vertically. The title, each row and
 * the section's visibility are bound to a VolumeSliderViewModel once a data context is set. Each
 * row is a FavoriteVolumeSliderDetails bound to one slider member of that view model.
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
    [Register("gandalf.droid.areas.home.favorite.FavoriteVolumeSliderPair")]
    public class FavoriteVolumeSliderPair : BindableLinearLayout<AdvancedFeatureSliderViewModel>
    {
        LabelControl _title;
        FavoriteVolumeSliderDetails _rightSlider;
        FavoriteVolumeSliderDetails _leftSlider;

        public FavoriteVolumeSliderPair(Context context) : base(context)
        {
            Initialize();
        }

        public FavoriteVolumeSliderPair(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize();
        }

        private void Initialize()
        {
            Orientation = Orientation.Vertical;
            _title = this.InitAndAdd<LabelControl>();
            // Rows appear in the order they are added, so the right-volume row is above the
            // left-volume row.
            _rightSlider = this.InitAndAdd<FavoriteVolumeSliderDetails>();
            _leftSlider = this.InitAndAdd<FavoriteVolumeSliderDetails>();

            LayoutViews();
            Bind();
        }

        private void LayoutViews()
        {
            var categoryTitleLayout = new LinearLayout.LayoutParams(
                ViewGroup.LayoutParams.WrapContent,
                ViewGroup.LayoutParams.WrapContent);
            _title.LayoutParameters = categoryTitleLayout;

            // Both rows share this one LayoutParams instance: full width, with height taken from
            // their content.
            var sliderLayout = new LinearLayout.LayoutParams(
                ViewGroup.LayoutParams.MatchParent,
                ViewGroup.LayoutParams.WrapContent);
            _rightSlider.LayoutParameters = sliderLayout;
            _leftSlider.LayoutParameters = sliderLayout;
        }

        private void Bind()
        {
            this.DelayBind(() =>
            {
                var set = this.CreateBindingSet<FavoriteVolumeSliderPair, VolumeSliderViewModel>();

                set.Bind(_title)
                .To(vm => vm.VolumeSectionHeaderText);

                // With no For, each row's default binding target receives the matching slider
                // member.
                set.Bind(_rightSlider)
                .To(vm => vm.RightVolumeSlider);

                set.Bind(_leftSlider)
                .To(vm => vm.LeftVolumeSlider);

                // Hidden is inverted into Visibility for the whole section, so the title and both
                // rows hide together.
                set.Bind()
                .For(nameof(Visibility))
                .To(vm => vm.Hidden)
                .WithConversion("InvertedVisibility");

                set.Apply();
            });
        }
    }
}
