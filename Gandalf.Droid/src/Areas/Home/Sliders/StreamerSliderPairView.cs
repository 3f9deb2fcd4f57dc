/*
 * Shows two stacked streamer sliders with names, side labels, a mute button for each slider and a
 * split toggle, and drives them from MvvmCross bindings to a DeviceSliderPairViewModel. Initialize
 * inflates the layout, finds the child views, hooks up the button clicks and registers a deferred
 * binding set that maps view-model values onto the bindable properties below. Click handlers never
 * change the view's state themselves. They run a bound command with the toggled flag, and the new
 * value comes back through a bound setter, which then updates icons, tints, enablement and
 * visibility. The IsSplit setter grows the container to 1.7 times its first measured height and
 * fades in the top slider and side texts. While that runs, isAnimating makes the setter ignore
 * further split changes.
 */
using System;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using MvvmCross.Binding.Attributes;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Droid.BindingContext;
using Gandalf.Droid.Extensions;
using Gandalf.Droid.Shared.HorizontalSlider;
using Android.Graphics;
using System.Windows.Input;
using Gandalf.Home;
using Android.Content.Res;
using Common;
using Gandalf.Classes;
using MvvmCross.Platform.Core;
using MvvmCross.Binding.Droid.Views;
using Android.Widget;
using Android.Graphics.Drawables;

namespace Gandalf.Droid.Areas.Home.Sliders
{
    public class StreamerSliderPairView : RelativeLayout, IMvxBindingContextOwner
    {
        TextView SliderNameTop;
        TextView SliderNameBottom;
        FrameLayout SliderContainer;
        TextView HiSideTxtTop;
        TextView HiSideTxtBottom;
        RelativeLayout TopSlider;
        RelativeLayout BottomSlider;
        HorizontalAnimSlider StreamerTop;
        HorizontalAnimSlider StreamerBottom;
        private ImageView splitButton;
        private ImageView mutedButton_Top, mutedButton_Bottom;
        /// <summary>
        /// True from the start of a split or collapse animation until Duration + 20 ms later. While
        /// it is set, split clicks and IsSplit assignments are ignored.
        /// </summary>
        private bool isAnimating = false;
        /// <summary>
        /// Height of the collapsed container, taken the first time IsSplit is set after the
        /// container has a height. Collapsing restores this height, and splitting scales it by 1.7.
        /// </summary>
        private int sliderControlHeight;
        public ICommand CollapseSplitCommandInView { get; set; }
        public ICommand CollapseMuteTopCommandInView { get; set; }
        public ICommand CollapseMuteBottomCommandInView { get; set; }

        public Color UnmuteTint { get; set; }
        public Color MutedTint { get; set; }

        /// <summary>
        /// Fade length in milliseconds. It is also the basis of the delay that clears isAnimating.
        /// </summary>
        private const int Duration = 300;
        /// <summary>
        /// Backing fields for the bound properties. Each setter stores its value before it updates
        /// the child views.
        /// </summary>
        private bool isSplit, isMutedTop, isMutedBottom, isMuteButtonTop, isMuteButtonBottom, topIsVisible, bottomIsVisible;
        private StringsIds slidePairTextTop, slidePairTextBottom, slidePairSideTextTop, slidePairSideTextBottom;

        public StreamerSliderPairView(Context context) : base(context)
        {
            // Without attributes this constructor supplies the view's own style resource as the
            // default style.
            Initialize(context, null, Resource.Style.StreamerSliderPairViewstyle);
        }

        public StreamerSliderPairView(Context context, int defStyle) : base(context)
        {
            Initialize(context, null, defStyle);
        }

        public StreamerSliderPairView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            // Takes the style from the style attribute in the XML attributes.
            Initialize(context, attrs, attrs.StyleAttribute);
        }

        public StreamerSliderPairView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            Initialize(context, attrs, defStyle);
        }

        private void Initialize(Context context, IAttributeSet attrs, int defStyle)
        {
            // The layout is inflated with no root, so its own layout params are dropped. The next
            // line adds it with full width and content height.
            ViewGroup view = (ViewGroup)LayoutInflater.From(context).Inflate(Resource.Layout.view_streamer_slider_pair, null);
            this.AddView(view, new LayoutParams(LayoutParams.MatchParent, LayoutParams.WrapContent));

            SliderContainer = view.FindViewById<FrameLayout>(Resource.Id.linearSlider);

            StreamerTop = view.FindViewById<HorizontalAnimSlider>(Resource.Id.StreamerTop);
            // Both sliders start disabled. Only the IsMuteButtonTop and IsMuteButtonBottom setters
            // enable them.
            StreamerTop.IsEnabled = false;
            StreamerBottom = view.FindViewById<HorizontalAnimSlider>(Resource.Id.StreamerBottom);
            StreamerBottom.IsEnabled = false;


            SliderNameTop = view.FindViewById<TextView>(Resource.Id.TopSliderName);
            SliderNameTop.SetTextStyle(SharedThemeManager.DarkTheme.FontStyles.BodyLeft);
            SliderNameTop.SetTextColor(SharedThemeManager.DarkTheme.Element.ToDroidColor(1f));
            SliderNameBottom = view.FindViewById<TextView>(Resource.Id.BottomSliderName);
            SliderNameBottom.SetTextStyle(SharedThemeManager.DarkTheme.FontStyles.BodyLeft);
            SliderNameBottom.SetTextColor(SharedThemeManager.DarkTheme.Element.ToDroidColor(1f));

            HiSideTxtTop = view.FindViewById<TextView>(Resource.Id.HiSideTxtTop);
            HiSideTxtTop.SetTextStyle(SharedThemeManager.DarkTheme.FontStyles.BodyLeft);
            HiSideTxtTop.SetTextColor(SharedThemeManager.DarkTheme.Element.ToDroidColor(1f));
            // The side labels start fully transparent. Only a split fades them in.
            HiSideTxtTop.Alpha = 0;

            HiSideTxtBottom = view.FindViewById<TextView>(Resource.Id.HiSideTxtBottom);
            HiSideTxtBottom.SetTextStyle(SharedThemeManager.DarkTheme.FontStyles.BodyLeft);
            HiSideTxtBottom.SetTextColor(SharedThemeManager.DarkTheme.Element.ToDroidColor(1f));
            HiSideTxtBottom.Alpha = 0;

            TopSlider = view.FindViewById<RelativeLayout>(Resource.Id.TopSlider);
            BottomSlider = view.FindViewById<RelativeLayout>(Resource.Id.BottomSlider);

            splitButton = view.FindViewById<ImageView>(Resource.Id.splitRelativeLayout);
            splitButton.Click += SplitButton_Click;
            mutedButton_Top = view.FindViewById<ImageView>(Resource.Id.TopMuteImageView);
            mutedButton_Top.Click += Muted_Top_Button_Click;
            mutedButton_Bottom = view.FindViewById<ImageView>(Resource.Id.BottomMuteImageView);
            mutedButton_Bottom.Click += Muted_Bottom_Button_Click;

            // The context must implement IMvxLayoutInflaterHolder, or this cast throws
            // InvalidCastException.
            BindingContext = new MvxAndroidBindingContext(context, (IMvxLayoutInflaterHolder)context);
            // The set-up is deferred until a data context is supplied, so the bindings below are
            // created against a real DeviceSliderPairViewModel.
            this.DelayBind(() =>
            {
                var set = this.CreateBindingSet<StreamerSliderPairView, DeviceSliderPairViewModel>();

                set.Bind(StreamerTop).For(t => t.DataContext).To(m => m.TopSlider.Slider);
                set.Bind(StreamerBottom).For(t => t.DataContext).To(m => m.BottomSlider.Slider);

                // Both tints come from the top slider's view model and are also used for the
                // bottom mute button.
                set.Bind(this).For(mn => mn.UnmuteTint).To(m => m.TopSlider.UnmuteTint);
                set.Bind(this).For(mn => mn.MutedTint).To(m => m.TopSlider.MutedTint);

                set.Bind(this).For(mn => mn.SliderPairTextBottom).To(m => m.BottomSlider.LabelLeft);
                set.Bind(this).For(mn => mn.SliderPairTextTop).To(m => m.TopSlider.LabelLeft);
                set.Bind(this).For(mn => mn.SliderPairSideTextBottom).To(m => m.BottomSlider.LabelRight);
                set.Bind(this).For(mn => mn.SliderPairSideTextTop).To(m => m.TopSlider.LabelRight);

                set.Bind(splitButton).For("GNVisible").To(m => m.SplitIconVisible);
                set.Bind(this).For(m => m.CollapseSplitCommandInView).To(m => m.CollapseSplitCommand);
                set.Bind(this).For(mn => mn.IsSplit).To(m => m.IsSplit);
                set.Bind(this).For(m => m.CollapseMuteTopCommandInView).To(m => m.TopSlider.MuteUnmuteCommand);
                set.Bind(this).For(mn => mn.IsMutedTop).To(m => m.TopSlider.Muted);
                set.Bind(this).For(m => m.CollapseMuteBottomCommandInView).To(m => m.BottomSlider.MuteUnmuteCommand);
                set.Bind(this).For(mn => mn.IsMutedBottom).To(m => m.BottomSlider.Muted);
                set.Bind(this).For(mn => mn.IsMuteButtonTop).To(m => m.TopSlider.Enabled);
                set.Bind(this).For(mn => mn.IsMuteButtonBottom).To(m => m.BottomSlider.Enabled);

                set.Bind(this).For(mn => mn.TopIsVisible).To(m => m.TopSlider.Visible);
                set.Bind(this).For(mn => mn.BottomIsVisible).To(m => m.BottomSlider.Visible);

                // After Apply, the bindings have already pushed their current values through the
                // setters below.
                set.Apply();

                // Runs after Apply so that MutedTint already holds the bound value when the split
                // icon is tinted.
                this.splitButton.SetColorFilter(MutedTint, PorterDuff.Mode.Multiply);
            });
        }

        public event EventHandler SplitPressed;

        /// <summary>
        /// Raised only when a split or collapse actually starts animating, that is, when the
        /// container already has a height.
        /// </summary>
        private void OnSplitChanging()
        {
            SplitPressed?.Raise(this, EventArgs.Empty);
        }
        
        private void SplitButton_Click(object sender, EventArgs e)
        {
            // A click during the animation window is dropped, so the command cannot fire twice for
            // one transition.
            if (this.isAnimating)
                return;

            // The command receives the state being requested, not the current one. The icon
            // changes only once the view model writes IsSplit back.
            if (CollapseSplitCommandInView != null && CollapseSplitCommandInView.CanExecute(!isSplit))
                CollapseSplitCommandInView.Execute(!isSplit);
        }

        private void Muted_Top_Button_Click(object sender, EventArgs e)
        {
            // As with the split button, the requested muted state is passed to the command. The
            // icon and tint follow later through IsMutedTop.
            if (CollapseMuteTopCommandInView != null && CollapseMuteTopCommandInView.CanExecute(!isMutedTop))
                CollapseMuteTopCommandInView.Execute(!isMutedTop);
        }

        private void Muted_Bottom_Button_Click(object sender, EventArgs e)
        {
            if (CollapseMuteBottomCommandInView != null && CollapseMuteBottomCommandInView.CanExecute(!isMutedBottom))
                CollapseMuteBottomCommandInView.Execute(!isMutedBottom);
        }

        /// <summary>
        /// Splitting and collapsing both resize SliderContainer and fade TopSlider and both side
        /// labels. A value that arrives while isAnimating is true is dropped, and isSplit keeps its
        /// old value.
        /// </summary>
        public bool IsSplit { 
            get => isSplit; 
            set {
                if (isAnimating)
                    return;

                // Measured once only. A later call never overwrites the collapsed height, even
                // while the container is expanded.
                if (sliderControlHeight == 0 && SliderContainer.Height > 0)
                {
                    sliderControlHeight = SliderContainer.Height;
                }

                isSplit = value;
                if (isSplit)
                {
                    if (SliderContainer.Height > 0)
                    {
                        isAnimating = true;
                        OnSplitChanging();
                        this.HiSideTxtTop.Animate().Alpha(1).SetDuration(Duration);
                        this.HiSideTxtBottom.Animate().Alpha(1).SetDuration(Duration);
                        // Clears the guard 20 ms after the fades should finish. With Duration 300,
                        // the view ignores split changes for 320 ms.
                        new Handler().PostDelayed(() =>
                        {
                            isAnimating = false;
                            return;
                        }, Duration + 20);
                        // Example: with a captured height of 200 px, the split container becomes
                        // (int)(200 * 1.7f) = 340 px high.
                        SliderContainer.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ((int)(sliderControlHeight * 1.7f)));


                        this.TopSlider.Animate().Alpha(1).SetDuration(Duration).Start();
                        // The arrow changes only on this path. When the split has to wait for
                        // layout, the icon stays as it was until the retry.
                        splitButton.SetImageResource(Resource.Drawable.hardware_down_arrow);
                    }
                    else
                    {
                        // Before layout the container has no height to scale. The view model
                        // already holds the split, so IsSplit is set again after a second, once
                        // the container has been laid out.
                        new Handler().PostDelayed(() =>
                        {
                            // The retry runs only once. If the user has collapsed in the meantime,
                            // or the container still has no height, nothing happens. It also does
                            // nothing while an animation is running, because the setter returns
                            // early.
                            if (isSplit && SliderContainer.Height > 0)
                            {
                                IsSplit = true;
                            }
                        }, 1000);
                    }
                }
                else
                {
                    if (SliderContainer.Height > 0)
                    {
                        isAnimating = true;
                        OnSplitChanging();
                        this.HiSideTxtTop.Animate().Alpha(0).SetDuration(Duration);
                        this.HiSideTxtBottom.Animate().Alpha(0).SetDuration(Duration);
                        new Handler().PostDelayed(() =>
                        {
                            isAnimating = false;
                            return;
                        }, Duration + 20);

                        this.TopSlider.Animate().Alpha(0).SetDuration(Duration).Start();
                        SliderContainer.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, sliderControlHeight);
                    }
                    else
                    {
                        // Before layout the container is not resized. Hiding the top slider is
                        // enough, because the container has not yet been enlarged.
                        this.TopSlider.Alpha = 0;
                    }

                    // Set on both collapse paths, including the one before layout.
                    splitButton.SetImageResource(Resource.Drawable.hardware_up_arrow);
                }
            }
        }

        public bool IsMutedTop
        {
            get => isMutedTop;
            set
            {
                // The slider's muted flag is updated before the icon so both show the same state.
                isMutedTop = value;
                this.StreamerTop.IsMuted = isMutedTop;
                if (isMutedTop)
                {
                    // A muted top slider shows the mute icon tinted with UnmuteTint, and an
                    // unmuted one shows the unmute icon tinted with MutedTint.
                    mutedButton_Top.SetImageResource(Resource.Drawable.hardware_mute);
                    mutedButton_Top.SetColorFilter(UnmuteTint, PorterDuff.Mode.Multiply);
                }
                else
                {
                    mutedButton_Top.SetImageResource(Resource.Drawable.hardware_unmute);
                    mutedButton_Top.SetColorFilter(MutedTint, PorterDuff.Mode.Multiply);
                }
            }
        }
        public bool IsMutedBottom
        {
            get => isMutedBottom;
            set
            {
                isMutedBottom = value;
                this.StreamerBottom.IsMuted = isMutedBottom;
                if (isMutedBottom)
                {
                    mutedButton_Bottom.SetImageResource(Resource.Drawable.hardware_mute);
                    mutedButton_Bottom.SetColorFilter(UnmuteTint, PorterDuff.Mode.Multiply);
                }
                else
                {
                    mutedButton_Bottom.SetImageResource(Resource.Drawable.hardware_unmute);
                    mutedButton_Bottom.SetColorFilter(MutedTint, PorterDuff.Mode.Multiply);
                }
            }
        }

        public bool IsMuteButtonTop
        {
            get => isMuteButtonTop;
            set
            {
                this.isMuteButtonTop = value;
                // The button gets UnmuteTint only when it is enabled and the slider is muted. A
                // disabled button always gets MutedTint, whatever its mute state.
                mutedButton_Top.SetColorFilter((isMuteButtonTop && isMutedTop) ? UnmuteTint : MutedTint, PorterDuff.Mode.Multiply);
                this.mutedButton_Top.Enabled = isMuteButtonTop;
                // This flag controls both the button and the slider, so a disabled slider cannot
                // be dragged either.
                this.StreamerTop.IsEnabled = isMuteButtonTop;
            }
        }
        public bool IsMuteButtonBottom
        {            
            get => isMuteButtonBottom;
            set
            {
                this.isMuteButtonBottom = value;
                // Same rule as the top button: UnmuteTint only when the button is enabled and the
                // slider is muted.
                mutedButton_Bottom.SetColorFilter((isMuteButtonBottom && isMutedBottom) ? UnmuteTint : MutedTint, PorterDuff.Mode.Multiply);
                this.mutedButton_Bottom.Enabled = isMuteButtonBottom;
                this.StreamerBottom.IsEnabled = isMuteButtonBottom;
            }
        }

        public bool TopIsVisible
        {
            get => topIsVisible;
            set
            {
                this.topIsVisible = value;
                // Gone takes the slider out of layout entirely. This is separate from the alpha
                // fades that IsSplit applies to TopSlider.
                this.TopSlider.Visibility = topIsVisible ? ViewStates.Visible : ViewStates.Gone;
            }
        }

        public bool BottomIsVisible
        {
            get => bottomIsVisible;
            set
            {
                this.bottomIsVisible = value;
                this.BottomSlider.Visibility = bottomIsVisible ? ViewStates.Visible : ViewStates.Gone;
            }
        }

        public StringsIds SliderPairTextTop
        {
            get => slidePairTextTop;
            set
            {
                this.slidePairTextTop = value;
                // A null value or blank text fades the name out but leaves the previous text in
                // the TextView.
                if (SliderPairTextTop == null || String.IsNullOrWhiteSpace(slidePairTextTop.Text))
                {
                    this.SliderNameTop.Animate().Alpha(0).SetDuration(Duration);
                    return;
                }
                // Text is assigned before the fade-in, so the name never fades in showing stale
                // text.
                this.SliderNameTop.Text = this.SliderPairTextTop.Text;
                this.SliderNameTop.Animate().Alpha(1).SetDuration(Duration);
            }
        }

        public StringsIds SliderPairTextBottom
        {
            get => slidePairTextBottom;
            set
            {
                this.slidePairTextBottom = value;
                // Same rule as the top name: nothing or blank text hides the label without
                // clearing it.
                if(SliderPairTextBottom == null || String.IsNullOrWhiteSpace(slidePairTextBottom.Text))
                {
                    this.SliderNameBottom.Animate().Alpha(0).SetDuration(Duration);
                    return;
                }
                this.SliderNameBottom.Text = this.SliderPairTextBottom.Text;
                this.SliderNameBottom.Animate().Alpha(1).SetDuration(Duration);
            }
        }

        public StringsIds SliderPairSideTextTop
        {
            get => slidePairSideTextTop;
            set
            {
                slidePairSideTextTop = value;
                // A null value clears the text. Whether the label is visible is still decided by
                // IsSplit through its alpha.
                this.HiSideTxtTop.Text = SliderPairSideTextTop?.Text;
            }
        }
        
        public StringsIds SliderPairSideTextBottom
        {
            get => slidePairSideTextBottom;
            set
            {
                this.slidePairSideTextBottom = value;
                // A null value clears the text. The label's alpha is still decided by IsSplit.
                this.HiSideTxtBottom.Text = SliderPairSideTextBottom?.Text;
            }
        }
        public IMvxBindingContext BindingContext { get; set; }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Clears the bindings so that view-model changes no longer reach this view's
                // setters once it is disposed.
                BindingContext.ClearAllBindings();
            }
            base.Dispose(disposing);
        }

        [MvxSetToNullAfterBinding]
        public virtual object DataContext
        {
            get { return BindingContext.DataContext; }
            set { BindingContext.DataContext = value; }
        }
    }
}
