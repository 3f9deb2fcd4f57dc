/*
 * Builds a read-only summary of TSG favorite settings: a vertical list with a headline and four
 * indented rows, bound to a TSGFavoriteDetailsViewModel once a data context arrives. The
 * SectionVisibility flags, bound from the view model, show or hide each row and collapse the whole
 * view when no flag is set. FavoriteLabelValueControl is the shared row base. Its constructor
 * creates title, value and slider children, places them with RelativeLayout rules, and then lets
 * subclasses add bindings through OnSetupBindings. Rows take every touch event, so their sliders
 * never react to input.
 */
using System;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using Gandalf.Droid.Extensions;
using Gandalf.Droid.Shared.TalriVia;
using Gandalf.Droid.Shared.ViewControls;
using Gandalf.ViewModels.Favorites;
using MvvmCross.Binding.BindingContext;
using Orientation = Android.Widget.Orientation;
using Gandalf.ViewModels.FineTuning;
using Android.Runtime;

namespace Gandalf.Droid.Areas.Home.Favorite
{
    [Register("gandalf.droid.areas.home.favorite.FavoriteTsgView")]
    public class FavoriteTsgView : BindableLinearLayout
    {
        private LabelControl title;
        private FavoriteSoundEnhancerSliderView lowFrequencySteps;
        private FavoriteSoundEnhancerSliderView highFrequencySteps;
        private FavoriteTSGNatucyveZos natucyveZos;
        private FavoriteTSGAmplitude amplitude;
        /// <summary>
        /// All four flags start set, matching the rows' initial visible state. Because the setter
        /// skips equal values, a first value with all four flags changes nothing.
        /// </summary>
        private TSGControlVisible visibility = TSGControlVisible.NatucyveZo | TSGControlVisible.NaturalSoundLevel | TSGControlVisible.LowFrequency | TSGControlVisible.HighFrequency;

        public FavoriteTsgView(Context context) : base(context)
        {
            Initialize();
        }

        public FavoriteTsgView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize();
        }

        private void Initialize()
        {
            Orientation = Orientation.Vertical;

            this.SetClipChildren(false);

            // The order of InitAndAdd calls is the vertical display order: title, high frequency,
            // low frequency, natucyveZos, amplitude.
            title = this.InitAndAdd<LabelControl>();

            highFrequencySteps = this.InitAndAdd<FavoriteSoundEnhancerSliderView>();
            lowFrequencySteps = this.InitAndAdd<FavoriteSoundEnhancerSliderView>();
            natucyveZos = this.InitAndAdd<FavoriteTSGNatucyveZos>();
            amplitude = this.InitAndAdd<FavoriteTSGAmplitude>();

            LayoutViews();

            Bind();
        }

        private void LayoutViews()
        {
            var titleParam = new LinearLayout.LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);
            titleParam.BottomMargin = this.Context.GetPxValue(5);
            title.LayoutParameters = titleParam;

            // The rows fill the width and are indented 20 from the start, so they sit under the
            // title.
            var layoutParams = new LinearLayout.LayoutParams(LayoutParams.MatchParent, LayoutParams.WrapContent);
            layoutParams.MarginStart = this.Context.GetPxValue(20);

            highFrequencySteps.LayoutParameters = layoutParams;
            lowFrequencySteps.LayoutParameters = layoutParams;
            natucyveZos.LayoutParameters = layoutParams;
            amplitude.LayoutParameters = layoutParams;
        }

        private void Bind()
        {
            // DelayBind runs the block only once a data context is available, so the bindings have
            // a view model to read.
            this.DelayBind(() =>
            {
                var set = this.CreateBindingSet<FavoriteTsgView, TSGFavoriteDetailsViewModel>();
                set.Bind(title).To(vm => vm.Headline);
                set.Bind(highFrequencySteps).To(vm => vm.HighFrequency);
                set.Bind(lowFrequencySteps).To(vm => vm.LowFrequency);
                // natucyveZos and amplitude get the whole view model as data context because their
                // own bindings read several of its properties, such as NatucyveZoLabel and
                // NatucyveZo.
                set.Bind(natucyveZos).For(l => l.DataContext).To(vm => vm);
                set.Bind(amplitude).For(l => l.DataContext).To(vm => vm);
                set.Bind().For(v => v.SectionVisibility).To(vm => vm.Visibility);
                set.Apply();
            });
        }

        private ViewStates GetViewState(bool result) => result ? ViewStates.Visible : ViewStates.Gone;

        public TSGControlVisible SectionVisibility
        {
            get => visibility;
            set
            {
                if (value != visibility)
                {
                    visibility = value;

                    // The whole section is Gone when no flag is set. For example, a value of
                    // LowFrequency alone shows the section and the low-frequency row and hides the
                    // other three.
                    Visibility = GetViewState((int)visibility != 0);

                    lowFrequencySteps.Visibility = GetViewState(visibility.HasFlag(TSGControlVisible.LowFrequency));
                    highFrequencySteps.Visibility = GetViewState(visibility.HasFlag(TSGControlVisible.HighFrequency));
                    natucyveZos.Visibility = GetViewState(visibility.HasFlag(TSGControlVisible.NatucyveZo));
                    // The amplitude row follows the NaturalSoundLevel flag.
                    amplitude.Visibility = GetViewState(visibility.HasFlag(TSGControlVisible.NaturalSoundLevel));
                }
            }
        }
    }

    /// <summary>
    /// Base for one row: title top-left, value top-right, slider below. M is the view model type
    /// that subclasses bind against.
    /// </summary>
    public abstract class FavoriteLabelValueControl<T, M> : GNRelativeLayout where T : View where M : MvvmCross.Core.ViewModels.MvxViewModel
    {
        protected LabelControl _title;
        protected LabelControl _value;
        protected T _slider;

        public FavoriteLabelValueControl(Context context) : base(context)
        {
            Initialize();
        }

        public FavoriteLabelValueControl(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize();
        }
        public FavoriteLabelValueControl(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            Initialize();
        }

        private void Initialize()
        {
            this.SetClipChildren(false);

            // Only the title gets the favoriteControlLabelStyle attribute; the value label uses
            // the default style.
            _title = this.InitAndAdd<LabelControl>(Resource.Attribute.favoriteControlLabelStyle);
            _value = this.InitAndAdd<LabelControl>();
            _slider = this.InitAndAdd<T>();

            SetupLayouts();

            SetupBindings();
        }

        private void SetupLayouts()
        {
            RelativeLayout.LayoutParams titleParams = new RelativeLayout.LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);
            _title.LayoutParameters = titleParams;

            RelativeLayout.LayoutParams valueParams = new RelativeLayout.LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);
            valueParams.AddRule(LayoutRules.AlignParentRight);
            _value.LayoutParameters = valueParams;

            // HeightParam and MarginStart are virtual and are read here during the base
            // constructor. Overrides therefore run before the subclass constructor body and must
            // rely only on Context.
            RelativeLayout.LayoutParams sliderParams = new RelativeLayout.LayoutParams(LayoutParams.MatchParent, HeightParam);
            sliderParams.MarginStart = MarginStart;
            sliderParams.TopMargin = this.Context.GetPxValue(5);
            sliderParams.BottomMargin = this.Context.GetPxValue(5);
            // The slider is placed below the title by the title's Id, while the value stays on the
            // title's line at the right edge.
            sliderParams.AddRule(LayoutRules.Below, _title.Id);
            _slider.LayoutParameters = sliderParams;
        }

        /// <summary>
        /// The default slider indent is 74; FavoriteTSGNatucyveZos lowers it to 10.
        /// </summary>
        internal virtual int MarginStart => this.Context.GetPxValue(74);

        internal virtual int HeightParam => LayoutParams.MatchParent;

        /// <summary>
        /// Subclasses only add bindings to the set. SetupBindings applies it afterwards.
        /// </summary>
        protected abstract void OnSetupBindings(MvvmCross.Binding.BindingContext.MvxFluentBindingDescriptionSet<FavoriteLabelValueControl<T, M>, M> set);

        private void SetupBindings()
        {
            this.DelayBind(() =>
            {
                var set = this.CreateBindingSet<FavoriteLabelValueControl<T, M>, M>();
                OnSetupBindings(set);
                set.Apply();
            });
        }

        /// <summary>
        /// Returning true intercepts every touch, so child views such as the slider never receive
        /// it.
        /// </summary>
        public override bool OnInterceptTouchEvent(MotionEvent ev)
        {
            return true;
        }

        public override bool OnTouchEvent(MotionEvent e)
        {
            // Consumes the intercepted touch, so it does not pass to the parent either.
            return true;
        }
    }


    public class FavoriteTSGNatucyveZos : FavoriteLabelValueControl<Shared.ViewControls.TSG.TSGNaturalSounds, TSGFavoriteDetailsViewModel>
    {
        public FavoriteTSGNatucyveZos(Context context) : base(context)
        {
        }

        public FavoriteTSGNatucyveZos(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public FavoriteTSGNatucyveZos(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
        }


        protected override void OnSetupBindings(MvxFluentBindingDescriptionSet<FavoriteLabelValueControl<Shared.ViewControls.TSG.TSGNaturalSounds, TSGFavoriteDetailsViewModel>, TSGFavoriteDetailsViewModel> set)
        {
            set.Bind(_title).To(m => m.NatucyveZoLabel);
            set.Bind(_value).To(m => m.NatucyveZoValueLabel);
            // The natural-sounds control's own DataContext becomes the NatucyveZo part of the view
            // model.
            set.Bind(_slider).For(m => m.DataContext).To(m => m.NatucyveZo);
        }

        internal override int MarginStart => this.Context.GetPxValue(10);
    }
}
