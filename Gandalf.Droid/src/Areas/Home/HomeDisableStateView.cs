/*
 * A full-screen overlay that blurs what lies behind it and shows either an animated spinner or an
 * icon with a title and description, driven by bindings to HomeDisableStateViewModel. The
 * constructor creates the children, lays them out, then registers bindings that run once a data
 * context exists. The view model's IsActive switches between the spinner and the text content, and
 * its HomeDisableState shows or hides the whole overlay, fading it when the change needs it. The
 * two setter properties serve only as binding targets, and their getters return fixed values.
 */
using Android.Content;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using Gandalf.Droid.Extensions;
using Gandalf.Droid.Shared.TalriVia;
using Gandalf.Droid.Shared.ViewControls;
using Gandalf.ViewModels;
using Gandalf.ViewModels.Home.Cards;
using MvvmCross.Binding.BindingContext;

namespace Gandalf.Droid.Areas.Home
{
    public class HomeDisableStateView : GNRelativeLayout
    {
        public ImageView Loader;
        public ImageView Icon;
        public LabelControl ChargingTitle;
        public LabelControl ChargingDescription;
        public RealtimeBlurView BlurView;

        public HomeDisableStateView(Context context) : base(context)
        {
            Initialize();
        }

        private void Initialize()
        {
            // Being clickable lets the overlay take taps itself instead of passing them to views
            // beneath it.
            Clickable = true;
            SetGravity(GravityFlags.Center);

            this.AddRelativeLayoutParams(WindowManagerLayoutParams.MatchParent, WindowManagerLayoutParams.MatchParent);

            // Children get fixed Android resource ids so the Below rules in SetupLayouts can refer
            // to Icon and ChargingTitle by id.
            BlurView = this.InitAndAdd<RealtimeBlurView>(Android.Resource.Id.Background, null);
            Loader = this.InitAndAdd<ImageView>(Android.Resource.Id.Icon1, null);
            Icon = this.InitAndAdd<ImageView>(Android.Resource.Id.Icon2, null);
            ChargingTitle = this.InitAndAdd<LabelControl>(Android.Resource.Id.Text1, null);
            ChargingDescription = this.InitAndAdd<LabelControl>(Android.Resource.Id.Text2, null);

            SetupLayouts();
            SetupBindings();
        }

        private void SetupLayouts()
        {
            BlurView.AddRelativeLayoutParams(WindowManagerLayoutParams.MatchParent, WindowManagerLayoutParams.MatchParent);

            // The frame animation starts here and keeps running; SpinnerSetter only toggles the
            // loader's visibility.
            Loader.SetBackgroundResource(Resource.Drawable.spinDisableState);
            ((AnimationDrawable)Loader.Background).Start();

            var spinnerLoaderLayoutParams = new RelativeLayout.LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);
            spinnerLoaderLayoutParams.AddRule(LayoutRules.CenterInParent);

            var iconLayoutParams = new RelativeLayout.LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);
            // The 24-unit bottom margin, converted by GetPxValue, keeps a gap between the icon and
            // the title below it.
            iconLayoutParams.AppendMargins(0, 0, 0, Context.GetPxValue(24));
            iconLayoutParams.AddRule(LayoutRules.CenterInParent);

            var margin = Context.GetPxValue(56);

            // Title and description fill the width minus a 56-unit inset on each side and stack
            // under the icon through the Below rules.
            var titleLayoutParams = new RelativeLayout.LayoutParams(LayoutParams.MatchParent, LayoutParams.WrapContent);
            titleLayoutParams.AddRule(LayoutRules.Below, Icon.Id);
            titleLayoutParams.AppendMargins(margin, 0, margin, 0);
            titleLayoutParams.AddRule(LayoutRules.CenterInParent);
            ChargingTitle.LayoutParameters = titleLayoutParams;

            var descriptionLayoutParams = new RelativeLayout.LayoutParams(LayoutParams.MatchParent, LayoutParams.WrapContent);
            descriptionLayoutParams.AddRule(LayoutRules.Below, ChargingTitle.Id);
            descriptionLayoutParams.AppendMargins(margin, 0, margin, 0);
            descriptionLayoutParams.AddRule(LayoutRules.CenterInParent);

            Loader.LayoutParameters = spinnerLoaderLayoutParams;
            Icon.LayoutParameters = iconLayoutParams;
            ChargingTitle.LayoutParameters = titleLayoutParams;
            ChargingDescription.LayoutParameters = descriptionLayoutParams;
        }

        private void SetupBindings()
        {
            // DelayBind postpones building the binding set until a data context is assigned.
            this.DelayBind(() =>
            {
                var set = this.CreateBindingSet<HomeDisableStateView, HomeDisableStateViewModel>();

                set.Bind(Icon).For("ImageSrc").To(vm => vm.Icon);
                set.Bind(ChargingTitle).To(vm => vm.ChargingTitle);
                set.Bind(ChargingDescription).To(vm => vm.ChargingDescription);
                // IsActive true shows only the spinner; false hides it and shows the icon, title
                // and description.
                set.Bind(this).For(t => t.SpinnerSetter).To(vm => vm.IsActive);
                set.Bind(this).For(t => t.HomeDisableStateSetter).To(vm => vm.HomeDisableState);
                set.Apply();
            });
        }

        /// <summary>
        /// Write-only binding target whose getter always returns the enum default, so reads never
        /// reflect the current state.
        /// </summary>
        public HomeDisableStateEnum HomeDisableStateSetter
        {
            get { return default(HomeDisableStateEnum); }
            set { SetAnimatedVisibility(value); }
        }

        public bool SpinnerSetter
        {
            get { return false; }
            set
            {
                Loader.Visibility = value ? ViewStates.Visible : ViewStates.Gone;
                Icon.Visibility = value ? ViewStates.Gone : ViewStates.Visible;
                ChargingTitle.Visibility = value ? ViewStates.Gone : ViewStates.Visible;
                ChargingDescription.Visibility = value ? ViewStates.Gone : ViewStates.Visible;
            }
        }

        private void SetAnimatedVisibility(HomeDisableStateEnum value)
        {
            // Changes needing no transition snap at once: a visible overlay getting a state other
            // than Idle or Installing stays visible, and a hidden overlay getting Idle becomes
            // Gone.
            if ((Visibility == ViewStates.Visible && value != HomeDisableStateEnum.Idle && value != HomeDisableStateEnum.Installing)
                || (Visibility != ViewStates.Visible && value == HomeDisableStateEnum.Idle)
                )
            {
                Visibility = value != HomeDisableStateEnum.Idle ? ViewStates.Visible : ViewStates.Gone;
                return;
            }

            // Drops any fade still running so two animations never overlap.
            ClearAnimation();

            // Idle fades out from 1 to 0; any other state fades in from 0 to 1, e.g. visible plus
            // Installing replays a fade-in.
            var alphaFrom = value == HomeDisableStateEnum.Idle ? 1.0f : 0.0f;
            var alphaTo = value == HomeDisableStateEnum.Idle ? 0.0f : 1.0f;

            var animation = new AlphaAnimation(alphaFrom, alphaTo) { Duration = 1000 };
            // Final visibility is applied only when the 1000 ms fade ends, so Idle becomes Gone
            // after it fades out.
            animation.AnimationEnd += (sender, args) => Visibility = value != HomeDisableStateEnum.Idle ? ViewStates.Visible : ViewStates.Gone;
            // Made visible first so both the fade-in and the fade-out are actually drawn.
            Visibility = ViewStates.Visible;
            StartAnimation(animation);
        }
    }
}
