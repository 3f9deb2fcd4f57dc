/*
 * Builds a fine-tuning screen that hosts a gain control and three animated sound-enhancer controls
 * (speech focus, wind, noise) and binds them to a FineTuningViewModel. The view is inflated and
 * wired once, then cached and returned on later calls. All three animation controls share one
 * interaction counter. The first interaction to start fades the gain control out and tells the
 * FineTuneActivity. When the count drops back to zero, the gain control fades in again. Gain
 * slider events are re-raised through the fragment's own public handlers, with the fragment as
 * sender.
 */
using System;
using Android.Animation;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using Gandalf.Droid.Shared.ViewControls.GainControl;
using Gandalf.Droid.Shared.ViewControls.SoundEnhancer;
using Gandalf.Extensions;
using Gandalf.ViewModels;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using MvvmCross.Platform.Core;
using NLog;
namespace Gandalf.Droid.Areas.Finetune
{
    public class SoundEnhancerFragment : SEFragment
    {
        GainControl gainControl;
        FrameLayout animationLayout;
        SESliderContainer sliderContainer;
        View createdView;

        SESpeechFocusAnimationControl speechFocus;
        SEWindAnimationControl wind;
        SENoiseAnimationControl pnr;
        GainControlHost ghc;

        /// <summary>
        /// Number of animation-control interactions now in progress: each start adds one and each
        /// end subtracts one.
        /// </summary>
        int counter;
        
        public EventHandler SliderChangeBegin;
        public EventHandler SliderChanging;
        public EventHandler SliderChangeEnd;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {

            // Setup runs only on the first call, so the bindings and event subscriptions are never
            // added twice when the fragment's view is requested again.
            if (createdView == null)
            {
                createdView = inflater.Inflate(Resource.Layout.fragment_sound_enhancer, null);
                ghc = createdView.FindViewById<GainControlHost>(Resource.Id.ghc_gain);
                sliderContainer = createdView.FindViewById<SESliderContainer>(Resource.Id.ghc_sliderContainer);
                animationLayout = createdView.FindViewById<FrameLayout>(Resource.Id.animationlayout);


                gainControl = ghc.GainControl;
                // Runs only after gainControl is assigned, because the method does nothing while
                // gainControl is null.
                SegementControlBottomPositionChanged();
                speechFocus = new SESpeechFocusAnimationControl(createdView.Context, null);
                wind = new SEWindAnimationControl(createdView.Context, null);
                pnr = new SENoiseAnimationControl(createdView.Context, null);

                sliderContainer.AttachAnimationControl(pnr);
                sliderContainer.AttachAnimationControl(speechFocus);
                sliderContainer.AttachAnimationControl(wind);

                // Each control's DataContext points at its own part of the view model, so the
                // controls update through the bindings rather than being set by hand.
                var set = this.CreateBindingSet<SoundEnhancerFragment, FineTuningViewModel>();

                set.Bind(ghc).For(v => v.DataContext).To(m => m.GainViewModel);

                set.Bind(sliderContainer).For(v => v.DataContext).To(m => m.SoundEnhancer);

                set.Bind(speechFocus).For(v => v.DataContext).To(m => m.SoundEnhancer.SpeechFocus);
                set.Bind(wind).For(v => v.DataContext).To(m => m.SoundEnhancer.WindNoise);
                set.Bind(pnr).For(v => v.DataContext).To(m => m.SoundEnhancer.PNR);
                set.Apply();

                speechFocus.InteractionStarted += InteractionStarted;
                speechFocus.InteractionEnded += InteractionEnded;

                wind.InteractionStarted += InteractionStarted;
                wind.InteractionEnded += InteractionEnded;

                pnr.InteractionStarted += InteractionStarted;
                pnr.InteractionEnded += InteractionEnded;

                // Every view is inserted at index 0, so each new view goes beneath the earlier
                // ones. The final order is speechFocus, wind, pnr, which leaves pnr drawn on top.
                animationLayout.AddView(pnr, 0, new FrameLayout.LayoutParams(FrameLayout.LayoutParams.MatchParent, FrameLayout.LayoutParams.MatchParent));
                animationLayout.AddView(wind, 0,new FrameLayout.LayoutParams(FrameLayout.LayoutParams.MatchParent,FrameLayout.LayoutParams.MatchParent));
                animationLayout.AddView(speechFocus, 0, new FrameLayout.LayoutParams(FrameLayout.LayoutParams.MatchParent, FrameLayout.LayoutParams.MatchParent));

                gainControl.SliderChanging += HandlerSliderChanging;
                gainControl.SliderChangeBegin += HandlerSliderChangeBegin;
                gainControl.SliderChangeEnd += HandlerSliderChangeEnd;
            }
            return createdView;
        }

        internal override void SegementControlBottomPositionChanged()
        {
            if (gainControl != null)
            {
                // Sets the gain level text's pixel position from the base fragment's
                // SegmentedControlBottomPosition value.
                gainControl.PixelsForLevelText = SegmentedControlBottomPosition;
            }
        }

        private void InteractionStarted(object sender, EventArgs e)
        {
            counter++;

            // Only the first overlapping interaction fades the gain control and notifies the
            // activity. For example, if wind starts and then pnr starts, the counter goes 1 and
            // then 2. The second start takes the else branch instead.
            if (counter == 1)
            {
                gainControl.Animate().Alpha(0.0f).SetDuration(400).Start();
                if (this.Activity is FineTuneActivity fineTuneActivity)
                {
                    // The sender's runtime type name tells the activity which control started; a
                    // null sender passes null.
                    fineTuneActivity.InteractionStarted(sender?.GetType().Name);
                }
            }
            else
            {
                // This in case many animations are currently active
                pnr.ForceHideIfNotActive();
                wind.ForceHideIfNotActive();
                speechFocus.ForceHideIfNotActive();
            }
        }

        private void InteractionEnded(object sender, EventArgs e)
        {
            counter--;
            // The gain control reappears only after every started interaction has ended, so the
            // fade-in happens once the counter is back to 0.
            if (counter == 0)
            {
                if (gainControl != null)
                {
                    gainControl.Animate().Alpha(1.0f).SetDuration(300).Start();
                }
                if (this.Activity is FineTuneActivity fineTuneActivity)
                {
                    fineTuneActivity.InteractionEnded();
                }
            }
        }

        void HandlerSliderChangeBegin(object sender, EventArgs args)
        {
            // Forwards the gain control's slider event to listeners on the fragment through the
            // Raise extension, with the fragment as sender.
            SliderChangeBegin.Raise(this);
        }

        void HandlerSliderChanging(object sender, EventArgs args)
        {
            SliderChanging.Raise(this);
        }

        void HandlerSliderChangeEnd(object sender, EventArgs args)
        {
            SliderChangeEnd.Raise(this);
        }
    }
}
