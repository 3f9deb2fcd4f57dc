/*
 * Stacks three sound-enhancer slider views for noise, speech and wind vertically, each taking an
 * equal share of the height. Once a SoundEnhancerSliderViewModel is available, each child is bound
 * to its matching slider property. The visibility of the whole layout follows whether that view
 * model reports any sound-enhancer features.
 */
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Widget;
using Gandalf.Droid.Extensions;
using Gandalf.Droid.Shared.TalriVia;
using Gandalf.ViewModels.Favorites;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platform.Core;

namespace Gandalf.Droid.Areas.Home.Favorite
{
    [Register("Gandalf.Droid.Areas.Home.Favorite.FavoriteSoundEnhancersLayout")]
    public class FavoriteSoundEnhancersLayout : BindableLinearLayout
    {
        private FavoriteSoundEnhancerSliderView _noiseSlider;
        private FavoriteSoundEnhancerSliderView _speechSlider;
        private FavoriteSoundEnhancerSliderView _windSlider;

        public FavoriteSoundEnhancersLayout(Context context) : base(context)
        {
            Initialize();
        }

        public FavoriteSoundEnhancersLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize();
        }

        public FavoriteSoundEnhancersLayout(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            Initialize();
        }

        private void Initialize()
        {
            Orientation = Orientation.Vertical;

            // The children are added in this order, so noise is on top, then speech, then wind.
            _noiseSlider = this.InitAndAdd<FavoriteSoundEnhancerSliderView>();
            _speechSlider = this.InitAndAdd<FavoriteSoundEnhancerSliderView>();
            _windSlider = this.InitAndAdd<FavoriteSoundEnhancerSliderView>();

            SetupLayouts();
            SetupBindings();
        }

        private void SetupLayouts()
        {
            // A height of 0 with a weight of 1 splits the vertical space equally. A 300 px tall
            // layout gives each slider 100 px.
            var layoutParams =
                    new LayoutParams(LayoutParams.MatchParent, 0, 1f);

            // One LayoutParams instance is shared by all three sliders, so any later change to it
            // would affect all of them.
            _noiseSlider.LayoutParameters = _speechSlider.LayoutParameters = _windSlider.LayoutParameters = layoutParams;
        }

        private void SetupBindings()
        {
            // The bindings are deferred until a data context is set, which lets the set target
            // SoundEnhancerSliderViewModel.
            this.DelayBind(() =>
            {
                var set = this.CreateBindingSet<FavoriteSoundEnhancersLayout, SoundEnhancerSliderViewModel>();

                // No For is given, so each child's default binding target receives the slider view
                // model.
                set.Bind(_noiseSlider)
                    .To(vm => vm.NoiseSlider);

                set.Bind(_speechSlider)
                    .To(vm => vm.SpeechSlider);

                set.Bind(_windSlider)
                    .To(vm => vm.WindSlider);

                // Visibility is bound on this layout itself, so the three sliders are shown or
                // hidden together according to ContainsSoundEnhancerFeatures.
                set.Bind().For("Visible").To(vm => vm.ContainsSoundEnhancerFeatures);

                set.Apply();
            });
        }
    }
}
