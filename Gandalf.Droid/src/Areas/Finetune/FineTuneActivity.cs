/*
 * Hosts two fragments that take turns in one content container, chosen by a segmented tab control,
 * and binds the header, tab control, footer and both fragments to parts of FineTuningViewModel.
 * OnViewModelSet inflates the layout, creates the fragments, finds the controls, applies the
 * bindings, wires the events and puts soundEnhancer in first. Tab selection then swaps the
 * fragments. Slider and interaction events slide the tab control up and shrink it while the user
 * works, and a toast value from the view model is shown as a snackbar.
 */
using System;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Support.Design.Widget;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Gandalf.Classes;
using Gandalf.Droid.Extensions;
using Gandalf.Droid.Shared.ViewControls;
using Gandalf.Droid.Shared.ViewControls.SegmentedControl;
using Gandalf.ViewModels;
using Gandalf.ViewModels.Common;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platform;

namespace Gandalf.Droid.Areas.Finetune
{
    /// <summary>
    /// Portrait only, and SingleTop, so a launch aimed at an instance already on top of the task
    /// reuses it instead of stacking a new one.
    /// </summary>
    [Activity(Label = "FineTuneActivity", ScreenOrientation = ScreenOrientation.Portrait, MainLauncher = false, Theme = "@style/DarkTheme", LaunchMode = LaunchMode.SingleTop)]
    public class FineTuneActivity : GNBaseActivity<FineTuningViewModel>
    {
        private HeaderControl header;
        private SegmentedControl tabpane;
        private FooterControl footer;
        private TSGFragment tsgFragment;

        private SoundEnhancerFragment soundEnhancer;

        /// <summary>
        /// Number of sliders being dragged at once. The tab control stays hidden while this is
        /// above zero.
        /// </summary>
        private int activeSliders;

        private View contentView;
        /// <summary>
        /// Holds the feature name passed to InteractionStarted, or "none" when no interaction runs.
        /// </summary>
        private string runningSEAnimation;
        /// <summary>
        /// Index of the segment whose fragment is in the container. Its default of 0 matches
        /// soundEnhancer, which OnViewModelSet inserts, so selecting segment 0 first does nothing.
        /// </summary>
        private int insertedFragment;
        protected override ColorStyles ColorStyle => ColorStyles.Dark;

        public FineTuneActivity() => Initialize();

        private void Initialize()
        {
        }

        private StringsIds toastMessage;

        /// <summary>
        /// Must run after OnViewModelSet has assigned the controls and fragments, because each
        /// binding targets the object held in the field at that moment.
        /// </summary>
        private void SetupBindings()
        {
            var bindingSet = this.CreateBindingSet<FineTuneActivity, FineTuningViewModel>();
            bindingSet.Bind(header).For(v => v.DataContext).To(m => m.HeaderViewModel);
            bindingSet.Bind(tabpane).For(v => v.DataContext).To(m => m.TabPanel);
            bindingSet.Bind(soundEnhancer).For(v => v.DataContext).To(m => m);
            bindingSet.Bind(tsgFragment).For(v => v.DataContext).To(m => m.TinnitusViewModel);
            bindingSet.Bind(footer).For(v => v.DataContext).To(m => m.FooterViewModel);
            
            // Bind() with no target binds the activity itself, so every change of Toast reaches
            // the ToastMessage setter.
            bindingSet.Bind().For(v => v.ToastMessage).To(m => m.Toast);
            bindingSet.Apply();
        }


        //Updates the values from the view model
        public StringsIds ToastMessage
        {
            get { return this.toastMessage; }
            // Stores every value, but shows a snackbar only for a non-null message with text. A
            // null or empty message clears the stored value silently.
            set
            {
                this.toastMessage = value;
                if (this.toastMessage != null && !string.IsNullOrEmpty(this.toastMessage.Text))
                {
                    ShowToast(this.toastMessage);
                }
            }
        }

        private void ShowToast(StringsIds message)
        {
            // Anchored on the content container with the long duration. Swipe to dismiss is then
            // turned off, so the snackbar stays until it times out.
            var snackbar = Snackbar.Make(contentView, message.Text, Snackbar.LengthLong);
            GNSnackbarBuilder.DisableSwipeToDismiss(GNSnackbarBuilder.SetupStyle(snackbar, 0, message.UITestID)).Show();
        }


        protected override void OnCreate(Bundle bundle)
        {

            base.OnCreate(bundle);
            
            // Clearing the translucent status flag and asking the window to draw the bar
            // backgrounds lets the colours set below take effect.
            Window.ClearFlags(WindowManagerFlags.TranslucentStatus);
            Window.AddFlags(WindowManagerFlags.DrawsSystemBarBackgrounds);
            Window.SetStatusBarColor(SharedThemeManager.DarkTheme.Background2.ToDroidColor());
            Window.SetNavigationBarColor(new Android.Graphics.Color(22, 22, 22));
        }
        protected override void OnPause()
        {
            // Set in OnPause so the modal enter and exit animations replace the default transition
            // when leaving this screen.
            OverridePendingTransition(Resource.Animation.modal_enter_anim, Resource.Animation.modal_exit_anim);
            base.OnPause();
        }
        protected override void OnViewModelSet()
        {
            base.OnViewModelSet();
            // The layout is inflated only here, once the view model exists. Every FindViewById
            // below depends on it.
            this.SetContentView(Resource.Layout.fine_tune_view);

            contentView = this.FindViewById(Resource.Id.contentFragment);
            tsgFragment = new TSGFragment();
            soundEnhancer = new SoundEnhancerFragment();

            // get controls
            header = FindViewById<HeaderControl>(Resource.Id.header);
            tabpane = FindViewById<SegmentedControl>(Resource.Id.segmentedControl);
            footer = FindViewById<FooterControl>(Resource.Id.footer);

            SetupBindings();

            // Recomputed on each layout pass. For example, header bottom 120 and tab bottom 200
            // give 80 to both fragments.
            tabpane.LayoutChange += (sender, e) => {
                soundEnhancer.SegmentedControlBottomPosition = tabpane.Bottom - header.Bottom;
                tsgFragment.SegmentedControlBottomPosition = tabpane.Bottom - header.Bottom;
            };
            tabpane.SelectionChanged += Tabpane_Checked;

            soundEnhancer.SliderChangeBegin += SliderChangeBegin;
            soundEnhancer.SliderChangeEnd += SliderChangeEnd;

            var ft = SupportFragmentManager.BeginTransaction();
            ft.Replace(Resource.Id.contentFragment, soundEnhancer);
            ft.Commit();
            runningSEAnimation = "none";
        }

        protected override void OnDestroy()
        {
            this.ViewModel?.Dispose();
            base.OnDestroy();
        }

        private void Tabpane_Checked(object sender, SegmentSelectionEventArgs e)
        {
            // Ignores a reselection of the current segment and any event after the activity is
            // destroyed, so the fragment manager is not used then.
            if (insertedFragment != e.SegmentSelected && !IsDestroyed)
            {
                insertedFragment = e.SegmentSelected;
                // Segment 0 maps to soundEnhancer, and any other index maps to tsgFragment.
                var fragment = e.SegmentSelected == 0 ? (Android.Support.V4.App.Fragment)soundEnhancer : (Android.Support.V4.App.Fragment)tsgFragment;

                if (!fragment.IsAdded)
                {
                    var ft = SupportFragmentManager.BeginTransaction();
                    ft.Replace(Resource.Id.contentFragment, fragment);
                    ft.Commit();
                }
            }

        }

        /// <summary>
        /// Only the first of several concurrent sliders starts the hide animation. For a height of
        /// 100 the control moves up by 150 and scales to 80% over 200 ms.
        /// </summary>
        private void SliderChangeBegin(object sender, EventArgs e)
        {
            if (activeSliders == 0)
            {
                tabpane.Animate().TranslationY(-tabpane.Height * 1.5f).ScaleY(0.8f).ScaleX(0.8f).SetDuration(200).Start();

            }
            activeSliders++;
        }

        private void SliderChangeEnd(object sender, EventArgs e)
        {
            // Only the release of the last active slider brings the control back to its resting
            // position and full size.
            activeSliders--;
            if (activeSliders == 0)
            {

                tabpane.Animate().TranslationY(0).ScaleY(1f).ScaleX(1f).SetDuration(200).Start();

            }
        }
        /// <summary>
        /// Same hide motion over 300 ms, but it does not use the activeSliders counter.
        /// </summary>
        internal void InteractionStarted(string soundEnhancerFeature)
        {
            tabpane.Animate().TranslationY(-tabpane.Height * 1.5f).ScaleY(0.8f).ScaleX(0.8f).SetDuration(300).Start();
            runningSEAnimation = soundEnhancerFeature;
        }

        internal void InteractionEnded()
        {
            // The 100 ms start delay holds the control hidden briefly before it returns.
            tabpane.Animate().TranslationY(0).ScaleY(1f).ScaleX(1f).SetDuration(300).SetStartDelay(100).Start();

            runningSEAnimation = "none";
        }
    }
}
