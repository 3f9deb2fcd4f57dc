/*
 * Full-screen dialog shown when no hearing aids are found, with a video, a title, body text, three
 * step labels and a try-again button, all driven by the view model. During view creation it sizes
 * the video from the screen dimensions and gives the dialog window a solid white background. At
 * start it clears the dim and window margins, then stretches the window to the screen width and to
 * the screen height plus the extra height measured by GetStatusBarHeight.
 */
using Android.Content.Res;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Gandalf.Droid.Areas.Personal.Learning;
using Gandalf.Droid.Shared.ViewControls;
using Gandalf.ViewModels.EntryFlow.StateMachine;
using Java.Lang;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Droid.Support.V4;
using Object = Java.Lang.Object;

namespace Gandalf.Droid.Areas.EntryFlow
{
    [Register("EntryFlowHearingAidsNotFoundFragment")]
    public class EntryFlowHearingAidsNotFoundFragment : MvxDialogFragment<EntryFlowHearingAidsNotFoundViewModel>
    {

        /// <summary>
        /// Each view reference is read from the inflated layout in OnCreateView before binding.
        /// </summary>
        private LinearLayout _videoBackground;
        private VideoViewTexture _video;
        private LabelControl _titleText;
        private LabelControl _bodyText;
        private LabelControl _step1Text;
        private LabelControl _step2Text;
        private LabelControl _step3Text;
        private ButtonControl _tryAgainButton;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            // The binding context must exist before BindingInflate, which inflates the layout
            // through it.
            this.EnsureBindingContextSet(savedInstanceState);

            var view = this.BindingInflate(Resource.Layout.fragment_hearingAidsNotFound, container);

            _videoBackground = view.FindViewById<LinearLayout>(Resource.Id.hearingAidsNotFoundVideoBackground);
            _video = view.FindViewById<VideoViewTexture>(Resource.Id.hearingAidsNotFoundVideo);
            _titleText = view.FindViewById<LabelControl>(Resource.Id.hearingAidsNotFoundTitle);
            _bodyText = view.FindViewById<LabelControl>(Resource.Id.hearingAidsNotFoundBodyText);
            _step1Text = view.FindViewById<LabelControl>(Resource.Id.hearingAidsNotFoundStep1);
            _step2Text = view.FindViewById<LabelControl>(Resource.Id.hearingAidsNotFoundStep2);
            _step3Text = view.FindViewById<LabelControl>(Resource.Id.hearingAidsNotFoundStep3);
            _tryAgainButton = view.FindViewById<ButtonControl>(Resource.Id.hearingAidsNotFoundButton);

            MeasureVideoViewDimensions();

            var bindingSet = this.CreateBindingSet<EntryFlowHearingAidsNotFoundFragment, EntryFlowHearingAidsNotFoundViewModel>();
            bindingSet.Bind(_video).For("VideoViewTextureSrc").To(vm => vm.VideoPath);
            bindingSet.Bind(_titleText).To(vm => vm.NoHearingAidsTitle);
            bindingSet.Bind(_bodyText).To(vm => vm.NoHearingAidsBodyText);

            bindingSet.Bind(_step1Text).To(vm => vm.NoHearingAidsLsItem1);
            bindingSet.Bind(_step2Text).To(vm => vm.NoHearingAidsLsItem2);
            bindingSet.Bind(_step3Text).To(vm => vm.NoHearingAidsLsItem3);

            bindingSet.Bind(_tryAgainButton).To(vm => vm.NoHearingAidsMainButton);

            bindingSet.Apply();
            RemovePaddingAroundDialog();
            return view;
        }


        public override void OnStart()
        {
            base.OnStart();
            RemoveDimAroundDialog();

            // The added GetStatusBarHeight lets the window, which LayoutNoLimits allows past the
            // screen bounds, also cover that strip.
            Dialog.Window.SetLayout(GetScreenWidth(), GetScreenHeight() + GetStatusBarHeight());
        }

        private void RemovePaddingAroundDialog()
        {
            var colorDrawable = new ColorDrawable(Android.Graphics.Color.White);
            // Replaces the window's default background drawable with a plain white ColorDrawable.
            Dialog.Window.SetBackgroundDrawable(colorDrawable);
        }

        private void MeasureVideoViewDimensions()
        {
            // Example: on a 1080x1920 screen the height is 384, smaller than the width, so
            // videoSize is 384 and the video is laid out 960 wide and 384 tall.
            var videoHeight = (int)(GetScreenHeight() * 0.2);
            var videoWidth = GetScreenWidth();

            var videoSize = (videoHeight > videoWidth) ? videoWidth : videoHeight;

            _video.LayoutParameters.Height = videoSize;
            _video.LayoutParameters.Width = (int)(videoSize * 2.5);
        }

        private void RemoveDimAroundDialog()
        {
            if (Dialog == null)
                return;
            var window = Dialog.Window;
            var windowAttributes = window.Attributes;

            windowAttributes.DimAmount = 0.0f; // completely transparent
            // Assignment replaces all existing flags with LayoutNoLimits alone, letting the window
            // extend beyond the screen bounds.
            windowAttributes.Flags = WindowManagerFlags.LayoutNoLimits;

            windowAttributes.HorizontalMargin = 0.0f;
            windowAttributes.VerticalMargin = 0.0f;

            // Writing the attributes back is what makes the window apply the changed values.
            window.Attributes = windowAttributes;
        }

        public int GetScreenWidth()
        {
            // Reads the system resources' display metrics, not the activity's.
            return Android.Content.Res.Resources.System.DisplayMetrics.WidthPixels;
        }

        public int GetScreenHeight()
        {
            return Android.Content.Res.Resources.System.DisplayMetrics.HeightPixels;
        }

        private int GetStatusBarHeight()
        {
            // Returns real display height minus usable height; for example 2340 real and 2220
            // usable gives 120, and equal heights give 0.
            Android.Util.DisplayMetrics appUsableScreenSize = new Android.Util.DisplayMetrics();
            Activity.WindowManager.DefaultDisplay.GetMetrics(appUsableScreenSize);
            int usableHeight = appUsableScreenSize.HeightPixels;

            // The same metrics object is reused, so usableHeight must be read before this call
            // overwrites it.
            Activity.WindowManager.DefaultDisplay.GetRealMetrics(appUsableScreenSize);
            int realHeight = appUsableScreenSize.HeightPixels;
            if (realHeight > usableHeight)
            {
                return realHeight - usableHeight;
            }
            else
            {
                return 0;
            }
        }
    }
}
