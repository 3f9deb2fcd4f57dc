/*
 * Shows the reboot step of the entry flow: a video plays during the reboot, and when the view
 * model reports the Rebooted state the video is paused and dimmed and an animated spinner appears.
 * OnCreate binds the spinner image, the fragment's own CurrentState property and the video source
 * to EntryFlowRebootViewModel. Later state changes arrive through the CurrentState setter, which
 * stores the state and then updates the video and spinner.
 */
using Android.Graphics.Drawables;
using Android.Media;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Gandalf.Droid.Areas.Personal.Learning;
using Gandalf.Droid.Shared.Base;
using Gandalf.Droid.Shared.ViewControls;
using Gandalf.ViewModels.EntryFlow;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Droid.Shared.Attributes;

namespace Gandalf.Droid.Areas.EntryFlow
{
    [MvxFragment(typeof(EntryFlowViewModel), Resource.Id.content_frame, true)]
    [Register("gandalf.droid.areas.entryflow.EntryFlowRebootFragment")]
    public class EntryFlowRebootFragment : EntryFlowBaseFragment<EntryFlowRebootViewModel>
    {
        /// <summary>
        /// Video opacity is 0.3 once rebooted and 1.0 for every other state.
        /// </summary>
        private const float DimmedAlphaValue = 0.3f;
        private const float FullAlphaValue = 1.0f;

        private VideoViewTexture _video;
        private AnimationDrawable rebootAnimation;
        private AnimationDrawable spinnerAnimation;
        private EntryFlowRebootViewModel.RebootState _currentState;

        protected override int ResourceLayoutId => Resource.Layout.EntryFlowReboot;

        protected override void OnCreate(View view)
        {
            base.OnCreate(view);
            _video = view.FindViewById<VideoViewTexture>(Resource.Id.EntryFlow_Reboot_Video);

            var bindingSet = this.CreateBindingSet<EntryFlowRebootFragment, EntryFlowRebootViewModel>();

            spinnerControl = CreateSpinnerControl(bindingSet);
            // Binding the view model's State to the fragment itself makes the CurrentState setter
            // the single entry point for state changes, and that setter does the view work.
            bindingSet.Bind(this).For(v => v.CurrentState).To(vm => vm.State);
            bindingSet.Bind(_video).For("VideoViewTextureSrc").To(vm => vm.RebootVideo);

            bindingSet.Apply();
        }

        ImageControl CreateSpinnerControl(MvvmCross.Binding.BindingContext.MvxFluentBindingDescriptionSet<EntryFlowRebootFragment, EntryFlowRebootViewModel> set)
        {
            var spinner = view.FindViewById<ImageControl>(Resource.Id.EntryFlow_Reboot_Spinner);
            // The spinner starts invisible and is shown only when the Rebooted state arrives.
            spinner.Visibility = ViewStates.Invisible;
            set.Bind(spinner).To(vm => vm.SpinnerIcon);

            return spinner;
        }

        public EntryFlowRebootViewModel.RebootState CurrentState
        {
            get => _currentState;
            set => UpdateState(value);
        }

        void UpdateState(EntryFlowRebootViewModel.RebootState value)
        {
            _currentState = value;

            // Only Rebooted touches the spinner. Any other state just restores full video opacity
            // and leaves the spinner's visibility and animation unchanged.
            if(value == EntryFlowRebootViewModel.RebootState.Rebooted)
            {
                _video.PauseVideo();
                spinnerControl.Visibility = ViewStates.Visible;

                // The cast requires the drawable supplied through SpinnerIcon to be an
                // AnimationDrawable. The animation is started again each time Rebooted is set.
                spinnerAnimation = (AnimationDrawable) spinnerControl.Drawable;
                spinnerAnimation.Start();

                DimRebootStatus();
            } 
            else
            {
                ShowRebootStatus();
            }
        }

        void DimRebootStatus()
        {
            _video.Alpha = DimmedAlphaValue;
        }

        void ShowRebootStatus()
        {
            _video.Alpha = FullAlphaValue;
        }
    }
}
