/*
 * Shows a pair of volume sliders that can be shown as one or split into two. Each slider has a
 * name label, a side label and a mute button. All state comes in from a VolumeSliderPairViewModel
 * through MvvmCross bindings onto the view's public properties, whose setters update the widgets.
 * Button clicks only ask the bound commands for the opposite state and wait for the new value to
 * come back through binding. The split and collapse changes share isAnimating, which blocks
 * further split changes for the length of the fade, and sliderControlHeight, the base container
 * height from which the split height is derived.
 */
using System;
using System.Windows.Input;
using Android.Animation;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using Gandalf.Droid.Extensions;
using Gandalf.Home;
using MvvmCross.Binding.Attributes;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Droid.BindingContext;

namespace Gandalf.Droid.Areas.Home.Sliders
{
    // ReSharper disable once InconsistentNaming
    public class VolumeSliderPairView : RelativeLayout, IMvxBindingContextOwner
    {
        TextView SliderNameTop;
        TextView SliderNameBottom;
        FrameLayout SliderContainer;
        TextView HiSideTxtTop;
        TextView HiSideTxtBottom;
        RelativeLayout TopSlider;
        RelativeLayout BottomSlider;
        Shared.HorizontalSlider.HorizontalAnimSlider VolumeTop;
        Shared.HorizontalSlider.HorizontalAnimSlider VolumeBottom;
        ImageView splitButton;
        ImageView mutedButton_Top;
        ImageView mutedButton_Bottom;

        /// <summary>
        /// Set at the start of a split or collapse animation and cleared Duration + 20 ms later;
        /// while it is set, both the split button and the IsSplit setter do nothing.
        /// </summary>
        bool isAnimating;
        /// <summary>
        /// Container height in pixels in the one-slider state, captured once from the first
        /// measured height; the split height is derived from it and collapsing restores it.
        /// </summary>
        int sliderControlHeight;
        /// <summary>
        /// Fade length in milliseconds for every alpha animation in this view.
        /// </summary>
        const int Duration = 300;
        bool isSplit;
        bool isMutedTop;
        bool isMutedBottom;
        bool isMuteButtonTop;
        bool isMuteButtonBottom;
        bool topIsVisible;
        bool bottomIsVisible;

        /// <summary>
        /// Label sources pushed in by binding; only their Text is shown.
        /// </summary>
        Classes.StringsIds slidePairTextTop;
        Classes.StringsIds slidePairTextBottom;
        Classes.StringsIds slidePairSideTextTop;
        Classes.StringsIds slidePairSideTextBottom;

        #region Constructors
        /// <summary>
        /// Without attributes the SliderPairView style is passed on to Initialize; the int overload
        /// also passes no attributes to the base layout.
        /// </summary>
        public VolumeSliderPairView(Context context) : base(context) { Initialize(context, null, Resource.Style.SliderPairView); }
        public VolumeSliderPairView(Context context, int defStyle) : base(context) { Initialize(context, null, defStyle); }
        public VolumeSliderPairView(Context context, IAttributeSet attrs) : base(context, attrs) { Initialize(context, attrs, attrs.StyleAttribute); }
        public VolumeSliderPairView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) { Initialize(context, attrs, defStyle); }
        #endregion

        #region Initalize control
        /// <summary>
        /// Inflates the pair layout, looks up and styles the child widgets, wires the three buttons
        /// and sets up a binding context. The context must implement IMvxLayoutInflaterHolder, or
        /// the cast below throws InvalidCastException.
        /// </summary>
        void Initialize(Context context, IAttributeSet attrs, int defStyle)
        {
            var view = (ViewGroup)LayoutInflater.From(context).Inflate(Resource.Layout.SliderPairView, null);
            AddView(view, new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent));

            SliderContainer = view.FindViewById<FrameLayout>(Resource.Id.SliderContainer);

            VolumeTop = view.FindViewById<Shared.HorizontalSlider.HorizontalAnimSlider>(Resource.Id.VolumeTop);
            // Both sliders stay disabled until IsMuteButtonTop and IsMuteButtonBottom enable them
            // from the view model's Enabled values.
            VolumeTop.IsEnabled = false;
            VolumeBottom = view.FindViewById<Shared.HorizontalSlider.HorizontalAnimSlider>(Resource.Id.VolumeBottom);
            VolumeBottom.IsEnabled = false;

            SliderNameTop = view.FindViewById<TextView>(Resource.Id.SliderNameTop);
            SliderNameTop.SetTextStyle(SharedThemeManager.DarkTheme.FontStyles.BodyLeft);
            SliderNameTop.SetTextColor(SharedThemeManager.DarkTheme.Element.ToDroidColor());

            SliderNameBottom = view.FindViewById<TextView>(Resource.Id.SliderNameBottom);
            SliderNameBottom.SetTextStyle(SharedThemeManager.DarkTheme.FontStyles.BodyLeft);
            SliderNameBottom.SetTextColor(SharedThemeManager.DarkTheme.Element.ToDroidColor());

            HiSideTxtTop = view.FindViewById<TextView>(Resource.Id.HiSideTxtTop);
            HiSideTxtTop.SetTextStyle(SharedThemeManager.DarkTheme.FontStyles.BodyLeft);
            HiSideTxtTop.SetTextColor(SharedThemeManager.DarkTheme.Element.ToDroidColor());
            // Side labels start invisible and are only faded in when the pair splits.
            HiSideTxtTop.Alpha = 0;

            HiSideTxtBottom = view.FindViewById<TextView>(Resource.Id.HiSideTxtBottom);
            HiSideTxtBottom.SetTextStyle(SharedThemeManager.DarkTheme.FontStyles.BodyLeft);
            HiSideTxtBottom.SetTextColor(SharedThemeManager.DarkTheme.Element.ToDroidColor());
            HiSideTxtBottom.Alpha = 0;

            TopSlider = view.FindViewById<RelativeLayout>(Resource.Id.SliderTop);
            BottomSlider = view.FindViewById<RelativeLayout>(Resource.Id.SliderBottom);

            splitButton = view.FindViewById<ImageView>(Resource.Id.splitButton);

            splitButton.Click += SplitButton_Click;

            mutedButton_Top = view.FindViewById<ImageView>(Resource.Id.MutedButton_Top);
            mutedButton_Top.Click += Muted_Top_Button_Click;

            mutedButton_Bottom = view.FindViewById<ImageView>(Resource.Id.MutedButton_Bottom);
            mutedButton_Bottom.Click += Muted_Bottom_Button_Click;

            BindingContext = new MvxAndroidBindingContext(context, (MvvmCross.Binding.Droid.Views.IMvxLayoutInflaterHolder)context, null);

            // DelayBind defers this block until a DataContext is set, at which point Apply pushes
            // the current view model values through the setters below.
            this.DelayBind(() =>
            {
                var bindingSet = this.CreateBindingSet<VolumeSliderPairView, VolumeSliderPairViewModel>();
                bindingSet.Bind(VolumeTop).For(t => t.DataContext).To(m => m.TopSlider.Slider);
                bindingSet.Bind(VolumeBottom).For(t => t.DataContext).To(m => m.BottomSlider.Slider);

                // Both tints are taken from the top slider only and are used for both mute buttons
                // and the split button.
                bindingSet.Bind(this).For(mn => mn.UnmuteTint).To(m => m.TopSlider.UnmuteTint);
                bindingSet.Bind(this).For(mn => mn.MutedTint).To(m => m.TopSlider.MutedTint);

                bindingSet.Bind(this).For(mn => mn.SliderPairTextBottom).To(m => m.BottomSlider.LabelLeft);
                bindingSet.Bind(this).For(mn => mn.SliderPairTextTop).To(m => m.TopSlider.LabelLeft);
                bindingSet.Bind(this).For(mn => mn.SliderPairSideTextBottom).To(m => m.BottomSlider.LabelRight);
                bindingSet.Bind(this).For(mn => mn.SliderPairSideTextTop).To(m => m.TopSlider.LabelRight);
                bindingSet.Bind(splitButton).For("GNVisible").To(m => m.SplitIconVisible);

                bindingSet.Bind(this).For(m => m.CollapseSplitCommandInView).To(m => m.CollapseSplitCommand);
                bindingSet.Bind(this).For(mn => mn.IsSplit).To(m => m.IsSplit);
                bindingSet.Bind(this).For(m => m.MuteTopCommandInView).To(m => m.TopSlider.MuteUnmuteCommand);
                bindingSet.Bind(this).For(mn => mn.IsMutedTop).To(m => m.TopSlider.Muted);
                bindingSet.Bind(this).For(m => m.MuteBottomCommandInView).To(m => m.BottomSlider.MuteUnmuteCommand);
                bindingSet.Bind(this).For(mn => mn.IsMutedBottom).To(m => m.BottomSlider.Muted);
                bindingSet.Bind(this).For(mn => mn.IsMuteButtonTop).To(m => m.TopSlider.Enabled);
                bindingSet.Bind(this).For(mn => mn.IsMuteButtonBottom).To(m => m.BottomSlider.Enabled);
                bindingSet.Bind(this).For(mn => mn.TopIsVisible).To(m => m.TopSlider.Visible);
                bindingSet.Bind(this).For(mn => mn.BottomIsVisible).To(m => m.BottomSlider.Visible);


                bindingSet.Apply();

                // Runs after Apply so MutedTint already holds the bound colour.
                splitButton.SetColorFilter(MutedTint, PorterDuff.Mode.Multiply);
            });
        }
        #endregion

        #region Buttonclicks
        /// <summary>
        /// Asks for the opposite of the current split state; IsSplit itself changes only when the
        /// view model pushes the new value back through binding. Taps during an animation are
        /// dropped.
        /// </summary>
        void SplitButton_Click(object sender, EventArgs e)
        {
            if (!isAnimating && CollapseSplitCommandInView != null && CollapseSplitCommandInView.CanExecute(!IsSplit))
            {
                CollapseSplitCommandInView.Execute(!IsSplit);
            }
        }

        /// <summary>
        /// Requests the inverse mute state; isMutedTop changes only when TopSlider.Muted comes back
        /// through the binding.
        /// </summary>
        void Muted_Top_Button_Click(object sender, EventArgs e)
        {
            if (MuteTopCommandInView != null && MuteTopCommandInView.CanExecute(!isMutedTop))
            {
                MuteTopCommandInView.Execute(!isMutedTop);
            }
        }

        /// <summary>
        /// Same as the top button, using the bottom slider's command and state.
        /// </summary>
        void Muted_Bottom_Button_Click(object sender, EventArgs e)
        {
            if (MuteBottomCommandInView != null && MuteBottomCommandInView.CanExecute(!isMutedBottom))
            {
                MuteBottomCommandInView.Execute(!isMutedBottom);
            }
        }
        #endregion

        #region DataProperties
        public bool IsSplit
        {
            get { return isSplit; }
            set
            {
                // A value that arrives during an animation is discarded entirely, and isSplit
                // keeps its old value.
                if (isAnimating == false)
                {
                    // Only the first positive height is kept. For example, if the container first
                    // measures 100 px, later splits use 170 px and collapses return to 100 px.
                    if (sliderControlHeight == 0 && SliderContainer.Height > 0)
                    {
                        sliderControlHeight = SliderContainer.Height;
                    }
                    isSplit = value;
                    if (isSplit)
                    {
                        if (SliderContainer.Height > 0)
                        {

                            // The flag is set before SplitPressed is raised, so if a handler sets
                            // IsSplit again, that nested call is ignored.
                            isAnimating = true;
                            OnSplitChanging();
                            HiSideTxtTop.Animate().Alpha(1f).SetDuration(Duration);
                            HiSideTxtBottom.Animate().Alpha(1f).SetDuration(Duration);
                            // A plain Handler posts to the looper of the thread that created it.
                            // The flag clears 20 ms after the fades end.
                            new Handler().PostDelayed(() =>
                            {
                                isAnimating = false;
                            }, Duration + 20);
                            // Replaces the container's layout parameters with 1.7 times the base
                            // height, e.g. 100 px becomes 170 px; the height jumps at once and
                            // only the alpha changes fade.
                            SliderContainer.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, (int)(sliderControlHeight * 1.7f));
                            // The top slider fades in while the bottom one stays as it was.
                            TopSlider.Animate().Alpha(1f).SetDuration(Duration).Start();
                            splitButton.SetImageResource(Resource.Mipmap.ic_split_off);
                        }
                        else
                        {
                            // Before layout the container has height 0, so the split height cannot
                            // be computed. The view model already holds the split, so IsSplit is
                            // set again after a second, once the view has been measured.
                            new Handler().PostDelayed(() =>
                            {
                                // isSplit is checked again so a collapse within the second cancels
                                // the retry. Going through the property runs the measured,
                                // animated path above.
                                if (isSplit && SliderContainer.Height > 0)
                                {
                                    IsSplit = true;
                                }
                            }, 1000);
                        }
                    }
                    else
                    {
                        // Collapsing mirrors splitting: the side labels and top slider fade out
                        // and the container goes back to the base height.
                        if (SliderContainer.Height > 0)
                        {
                            isAnimating = true;
                            OnSplitChanging();
                            HiSideTxtTop.Animate().Alpha(0f).SetDuration(Duration);
                            HiSideTxtBottom.Animate().Alpha(0f).SetDuration(Duration);
                            new Handler().PostDelayed(() =>
                            {
                                isAnimating = false;
                            }, Duration + 20);
                            TopSlider.Animate().Alpha(0f).SetDuration(Duration).Start();
                            SliderContainer.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, sliderControlHeight);
                        }
                        else
                        {
                            // The view has not been laid out yet, so the top slider is hidden at
                            // once without animation.
                            TopSlider.Alpha = 0;
                        }
                        // The icon is reset whether or not the collapse was animated.
                        splitButton.SetImageResource(Resource.Mipmap.ic_split);
                    }
                }
            }
        }


        /// <summary>
        /// Mirrors TopSlider.Muted onto the slider and swaps the button icon. The muted icon is
        /// tinted with UnmuteTint and the unmuted one with MutedTint.
        /// </summary>
        public bool IsMutedTop
        {
            get { return isMutedTop; }
            set
            {
                isMutedTop = value;
                VolumeTop.IsMuted = isMutedTop;
                if (isMutedTop)
                {
                    mutedButton_Top.SetImageResource(Resource.Mipmap.ic_slider_mute);
                    mutedButton_Top.SetColorFilter(UnmuteTint, PorterDuff.Mode.Multiply);
                }
                else
                {
                    mutedButton_Top.SetImageResource(Resource.Mipmap.ic_slider_unmute);
                    mutedButton_Top.SetColorFilter(MutedTint, PorterDuff.Mode.Multiply);
                }
            }
        }

        /// <summary>
        /// Same as IsMutedTop, applied to the bottom slider and its button.
        /// </summary>
        public bool IsMutedBottom
        {
            get { return isMutedBottom; }
            set
            {
                isMutedBottom = value;
                VolumeBottom.IsMuted = isMutedBottom;
                if (isMutedBottom)
                {
                    mutedButton_Bottom.SetImageResource(Resource.Mipmap.ic_slider_mute);
                    mutedButton_Bottom.SetColorFilter(UnmuteTint, PorterDuff.Mode.Multiply);
                }
                else
                {
                    mutedButton_Bottom.SetImageResource(Resource.Mipmap.ic_slider_unmute);
                    mutedButton_Bottom.SetColorFilter(MutedTint, PorterDuff.Mode.Multiply);
                }
            }
        }

        /// <summary>
        /// Enables or disables both the top mute button and its slider. The tint is UnmuteTint only
        /// when the button is enabled and the slider is muted. A later IsMutedTop value repaints
        /// the tint without looking at this flag.
        /// </summary>
        public bool IsMuteButtonTop
        {
            get { return isMuteButtonTop; }
            set
            {
                isMuteButtonTop = value;
                mutedButton_Top.SetColorFilter(isMuteButtonTop && isMutedTop ? UnmuteTint : MutedTint, PorterDuff.Mode.Multiply);
                mutedButton_Top.Enabled = isMuteButtonTop;
                VolumeTop.IsEnabled = isMuteButtonTop;
            }
        }

        /// <summary>
        /// Bottom counterpart of IsMuteButtonTop.
        /// </summary>
        public bool IsMuteButtonBottom
        {
            get { return isMuteButtonBottom; }
            set
            {
                isMuteButtonBottom = value;
                mutedButton_Bottom.SetColorFilter(isMuteButtonBottom && isMutedBottom ? UnmuteTint : MutedTint, PorterDuff.Mode.Multiply);
                mutedButton_Bottom.Enabled = isMuteButtonBottom;
                VolumeBottom.IsEnabled = isMuteButtonBottom;
            }
        }

        /// <summary>
        /// Raised once at the start of every animated split or collapse; it is not raised when the
        /// container is unmeasured.
        /// </summary>
        public event EventHandler SplitPressed;
        void OnSplitChanging()
        {
            // The handler is copied to a local first, so an unsubscribe between the check and the
            // call cannot leave a null delegate.
            var handler = SplitPressed;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Called with the requested split state as its parameter; when it is null, the split
        /// button does nothing.
        /// </summary>
        public ICommand CollapseSplitCommandInView { get; set; }

        public ICommand MuteTopCommandInView { get; set; }
        public ICommand MuteBottomCommandInView { get; set; }
        /// <summary>
        /// Plain properties; setting a tint repaints nothing until the next mute or enabled change,
        /// or the split button's one-time tint after binding.
        /// </summary>
        public Color UnmuteTint { get; set; }
        public Color MutedTint { get; set; }

        /// <summary>
        /// Gone also removes the slider from layout, not just from sight.
        /// </summary>
        public bool TopIsVisible
        {
            get
            {
                return topIsVisible;
            }
            set
            {
                topIsVisible = value;
                TopSlider.Visibility = topIsVisible ? ViewStates.Visible : ViewStates.Gone;
            }
        }

        public bool BottomIsVisible
        {
            get
            {
                return bottomIsVisible;
            }
            set
            {
                bottomIsVisible = value;
                BottomSlider.Visibility = bottomIsVisible ? ViewStates.Visible : ViewStates.Gone;
            }
        }

        /// <summary>
        /// With a null value or blank text the label fades out but keeps its previous Text;
        /// otherwise the new text is set and the label fades in.
        /// </summary>
        public Classes.StringsIds SliderPairTextTop
        {
            get { return slidePairTextTop; }
            set
            {
                slidePairTextTop = value;
                if (slidePairTextTop == null || string.IsNullOrWhiteSpace(slidePairTextTop.Text))
                {
                    SliderNameTop.Animate().Alpha(0).SetDuration(Duration);
                    return;
                }
                SliderNameTop.Text = SliderPairTextTop.Text;
                SliderNameTop.Animate().Alpha(1).SetDuration(Duration);
            }
        }

        /// <summary>
        /// Bottom counterpart of SliderPairTextTop.
        /// </summary>
        public Classes.StringsIds SliderPairTextBottom
        {
            get { return slidePairTextBottom; }
            set
            {
                slidePairTextBottom = value;
                if (slidePairTextBottom == null || string.IsNullOrWhiteSpace(slidePairTextBottom.Text))
                {
                    SliderNameBottom.Animate().Alpha(0).SetDuration(Duration);
                    return;
                }
                SliderNameBottom.Text = SliderPairTextBottom.Text;
                SliderNameBottom.Animate().Alpha(1).SetDuration(Duration);
            }
        }

        /// <summary>
        /// A null value sets the side label's text to null, which a TextView shows as empty; there
        /// is no fade here, since visibility follows the split state.
        /// </summary>
        public Classes.StringsIds SliderPairSideTextTop
        {
            get { return slidePairSideTextTop; }
            set
            {
                slidePairSideTextTop = value;
                HiSideTxtTop.Text = SliderPairSideTextTop?.Text;
            }
        }

        public Classes.StringsIds SliderPairSideTextBottom
        {
            get { return slidePairSideTextBottom; }
            set
            {
                slidePairSideTextBottom = value;
                HiSideTxtBottom.Text = SliderPairSideTextBottom?.Text;
            }
        }
        #endregion


        #region IMvvmCrossBinding
        public IMvxBindingContext BindingContext { get; set; }

        /// <summary>
        /// Bindings are cleared only on an explicit dispose, so the view model stops pushing values
        /// into widgets that are being released.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                BindingContext.ClearAllBindings();
            }
            base.Dispose(disposing);
        }

        [MvxSetToNullAfterBinding]
        public virtual object DataContext
        {
            // Stored in the binding context rather than in a field; setting it is what triggers
            // the deferred binding block in Initialize.
            get
            {
                return BindingContext.DataContext;
            }
            set
            {
                BindingContext.DataContext = value;
            }
        }
        #endregion
    }
}
