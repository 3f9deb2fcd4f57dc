/*
 * Shows a full-screen white dialog, with no dimming, that holds two videos that do not loop, each
 * with its own label and play button, all bound to an MvvmCross view model. The view model's
 * PlayHI and PlayRHI flags are bound to the fragment's two play-state properties. Setting a flag
 * to true hides that video's button and label and starts playback. Setting it to false pauses the
 * video and shows them again. When a video ends, its finished handler resets both the fragment
 * property and the view model flag. The play-state setters use the views found in OnCreateView, so
 * they can only run after it.
 */
using Android.Content.Res;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Widget;
using Gandalf.Droid.Areas.Personal.Learning;
using Gandalf.Droid.Shared.ViewControls;
using Gandalf.Droid.Shared.ViewControls.TSG;
using Gandalf.ViewModels.EntryFlow;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Droid.Support.V4;

namespace Gandalf.Droid.Shared.Dialogs
{
    [Register("RebootVideoDialogFragment")]
    public class RebootVideoDialogFragment :  
        MvxDialogFragment<EntryFlowRebootVideoOptionsViewModel>
    {
        private VideoViewTexture _hiVideo;
        private VideoViewTexture _rhiVideo;
        private ImageControl _closeButton;
        private LinearLayout _containerView;
        private LabelControl _title;
        private LabelControl _hiVideoLabel;
        private LabelControl _rhiVideoLabel;
        private TSGPlayButton _hiPlayButton;
        private TSGPlayButton _rhiPlayButton;
        private FrameLayout _rebootTitleContainer;
        /// <summary>
        /// These back the two bindable play-state properties and hold the last value set by the
        /// binding or by a finished handler.
        /// </summary>
        private bool _hiVideoPlayStateChange;
        private bool _rhiVideoPlayStateChange;

        public override Android.Views.View OnCreateView(Android.Views.LayoutInflater inflater, Android.Views.ViewGroup container, Bundle savedInstanceState)
        {
            // This runs before BindingInflate so the inflated layout has a binding context to
            // attach its bindings to.
            EnsureBindingContextSet(savedInstanceState);
            var ignore = this.BindingInflate(Resource.Layout.reboot_video_dialog, container);

            _containerView = ignore.FindViewById<LinearLayout>(Resource.Id.reboot_dialog_layout);
            _rebootTitleContainer = ignore.FindViewById<FrameLayout>(Resource.Id.title_container_lay);
            _hiVideo = ignore.FindViewById<VideoViewTexture>(Resource.Id.hi_video);
            _rhiVideo = ignore.FindViewById<VideoViewTexture>(Resource.Id.rhi_video);
            _closeButton = ignore.FindViewById<ImageControl>(Resource.Id.reboot_close_button);
            _title = ignore.FindViewById<LabelControl>(Resource.Id.title_label);
            _hiVideoLabel = ignore.FindViewById<LabelControl>(Resource.Id.hi_video_label);
            _rhiVideoLabel = ignore.FindViewById<LabelControl>(Resource.Id.rhi_video_label);
            _hiPlayButton = ignore.FindViewById<TSGPlayButton>(Resource.Id.hi_button);
            _rhiPlayButton = ignore.FindViewById<TSGPlayButton>(Resource.Id.rhi_button);
            // With looping off, each video plays once and then raises VideoFinishedPlaying, which
            // the handlers below use to reset the play state.
            _hiVideo.ShouldLoopVideo = false;
            _rhiVideo.ShouldLoopVideo = false;

            var set = this.CreateBindingSet<RebootVideoDialogFragment, EntryFlowRebootVideoOptionsViewModel>();
            _containerView.SetBackgroundColor(Android.Graphics.Color.White);

            set.Bind(_closeButton).For("Click").To(vm => vm.CloseViewCommand);
            set.Bind(_hiVideo).For(v => v.AutoPlay).To(vm => vm.AutoPlayVideo);
            set.Bind(_hiVideo).For("VideoViewTextureSrc").To(vm => vm.HIVideoSource);
            set.Bind(_rhiVideo).For(v => v.AutoPlay).To(vm => vm.AutoPlayVideo);
            set.Bind(_rhiVideo).For("VideoViewTextureSrc").To(vm => vm.RHIVideoSource);
            set.Bind(_title).To(vm => vm.Header);
            set.Bind(_hiVideoLabel).To(vm => vm.HIDescriptiveText);
            set.Bind(_rhiVideoLabel).To(vm => vm.RHIDescriptiveText);
            set.Bind(_hiPlayButton).For("Click").To(vm => vm.HIClick);
            set.Bind(_rhiPlayButton).For("Click").To(vm => vm.RHIClick);
            // Bind() with no view targets the fragment itself, so changes to PlayHI and PlayRHI
            // run the property setters. These bindings come after the FindViewById calls because
            // the setters use those views.
            set.Bind().For(x => x.HIVideoPlayStateChange).To(vm => vm.PlayHI);
            set.Bind().For(x => x.RHIVideoPlayStateChange).To(vm => vm.PlayRHI);

            // Apply pushes the current view model values, which can run the play-state setters
            // straight away.
            set.Apply();
            _rebootTitleContainer.SetBackgroundColor(Android.Graphics.Color.White);
            Dialog.Window.SetBackgroundDrawable(new ColorDrawable(Android.Graphics.Color.White));
            // Handlers are attached on every view creation, detached in OnStop and reattached in
            // OnStart, so a stop and restart without recreating the view keeps the reset wired.
            _hiVideo.VideoFinishedPlaying += HIVideo_VideoFinsihedPlaying;
            _rhiVideo.VideoFinishedPlaying += RHIVideo_VideoFinsihedPlaying;

            return ignore;
        }

        /// <summary>
        /// Removing each handler before adding it means a handler already attached in OnCreateView
        /// is not attached a second time. Removing a handler that is not attached does nothing.
        /// </summary>
        public override void OnStart()
        {
            base.OnStart();

            if (_hiVideo != null)
            {
                _hiVideo.VideoFinishedPlaying -= HIVideo_VideoFinsihedPlaying;
                _hiVideo.VideoFinishedPlaying += HIVideo_VideoFinsihedPlaying;
            }
            if (_rhiVideo != null)
            {
                _rhiVideo.VideoFinishedPlaying -= RHIVideo_VideoFinsihedPlaying;
                _rhiVideo.VideoFinishedPlaying += RHIVideo_VideoFinsihedPlaying;
            }

            RemoveDimAroundDialog();

            var displayMetrics = new DisplayMetrics();
            Activity.WindowManager.DefaultDisplay.GetMetrics(displayMetrics);
            // The width is the system screen width. The height adds the navigation bar's height to
            // the screen height so the window also covers the bar. For example, if the real height
            // is 2280 and the usable height is 2160, the bar is 120 pixels and 120 is added.
            Dialog.Window.SetLayout(GetScreenWidth(), this.GetScreenHeight() + this.GetNavigationBarHeight());
        }

        /// <summary>
        /// The fragment property is reset first, which pauses the video and restores its button and
        /// label. Then the view model flag is cleared so it matches the view.
        /// </summary>
        void HIVideo_VideoFinsihedPlaying(object sender, System.EventArgs e)
        {
            HIVideoPlayStateChange = false;
            ViewModel.PlayHI = false;
        }

        void RHIVideo_VideoFinsihedPlaying(object sender, System.EventArgs e)
        {
            RHIVideoPlayStateChange = false;
            ViewModel.PlayRHI = false;
        }

        /// <summary>
        /// A true value hides the button and label at once through a zero-duration alpha animation
        /// and then plays the video. A false value pauses the video and sets both views back to
        /// full opacity.
        /// </summary>
        public bool HIVideoPlayStateChange
        {
            get => _hiVideoPlayStateChange;
            set
            {
                _hiVideoPlayStateChange = value;

                if (value)
                {
                    _hiPlayButton.Animate().SetDuration(0).Alpha(0).Start();
                    _hiVideoLabel.Animate().SetDuration(0).Alpha(0).Start();
                    _hiVideo.PlayVideo();
                }
                else
                {
                    _hiVideo.PauseVideo();
                    _hiPlayButton.Alpha = 1;
                    _hiVideoLabel.Alpha = 1;
                }
            }
        }

        /// <summary>
        /// This mirrors HIVideoPlayStateChange for the second video and its own button and label.
        /// </summary>
        public bool RHIVideoPlayStateChange
        {
            get => _rhiVideoPlayStateChange;
            set
            {
                _rhiVideoPlayStateChange = value;

                if (value)
                {
                    _rhiPlayButton.Animate().SetDuration(0).Alpha(0).Start();
                    _rhiVideoLabel.Animate().SetDuration(0).Alpha(0).Start();
                    _rhiVideo.PlayVideo();
                }
                else
                {
                    _rhiVideo.PauseVideo();
                    _rhiPlayButton.Alpha = 1;
                    _rhiVideoLabel.Alpha = 1;
                }
            }
        }

        /// <summary>
        /// The attributes are changed on a copy and written back so the window picks up the change.
        /// Flags is replaced outright with LayoutNoLimits, not combined with the existing flags.
        /// </summary>
        void RemoveDimAroundDialog()
        {
            if (Dialog != null)
            {
                var window = Dialog.Window;
                var attributes = window.Attributes;

                attributes.DimAmount = 0.0f;
                attributes.Flags = Android.Views.WindowManagerFlags.LayoutNoLimits;
                attributes.HorizontalMargin = 0.0f;
                attributes.VerticalMargin = 0.0f;

                window.Attributes = attributes;
            }
        }

        /// <summary>
        /// This reads the system resources' metrics, not the activity's.
        /// </summary>
        public int GetScreenWidth()
        {
            return Android.Content.Res.Resources.System.DisplayMetrics.WidthPixels;
        }

        public int GetScreenHeight()
        {
            return Android.Content.Res.Resources.System.DisplayMetrics.HeightPixels;
        }

        /// <summary>
        /// GetMetrics gives the usable height and GetRealMetrics the full display height, so their
        /// difference is the height taken by the system bar. For example, 2280 real and 2160 usable
        /// gives 120. When the two are equal, it returns 0.
        /// </summary>
        private int GetNavigationBarHeight()
        {
            var displayMetrics = new DisplayMetrics();
            Activity.WindowManager.DefaultDisplay.GetMetrics(displayMetrics);
            int usableHeight = displayMetrics.HeightPixels;
            Activity.WindowManager.DefaultDisplay.GetRealMetrics(displayMetrics);
            int realHeight = displayMetrics.HeightPixels;

            if (realHeight > usableHeight)
                return realHeight - usableHeight;
            else
                return 0;
        }

        /// <summary>
        /// The handlers are detached while the fragment is stopped, so a video that ends then does
        /// not change the view or the view model. The null checks cover the case where no view was
        /// created.
        /// </summary>
        public override void OnStop()
        {
            base.OnStop();
            if (_hiVideo != null)
            {
                _hiVideo.VideoFinishedPlaying -= HIVideo_VideoFinsihedPlaying;
            }
            if (_rhiVideo != null)
            {
                _rhiVideo.VideoFinishedPlaying -= RHIVideo_VideoFinsihedPlaying;
            }
        }
    }
}
