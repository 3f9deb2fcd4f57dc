/*
 * Sets the video source of a VideoViewTexture from a bound name, one way from the view model. The
 * name gets the mp4 extension appended before it is handed to SetSourceVideo, and any exception is
 * caught and written to the binding trace.
 */
using System;
using Gandalf.Droid.Areas.Personal.Learning;
using MvvmCross.Binding;
using MvvmCross.Binding.Droid.Target;
using MvvmCross.Platform.Platform;

namespace Gandalf.Droid.Cross.Bindings
{
    public class VideoViewTextureSrcBinding : MvxAndroidTargetBinding
    {
        readonly VideoViewTexture videoViewTexture;

        const string VideoExtension = "mp4";

        public VideoViewTextureSrcBinding(VideoViewTexture vvt) : base(vvt)
        {
            videoViewTexture = vvt;
        }

        public override void SetValue(object value)
        {
            try
            {
                var videoName = (string)value;

                // A null, empty or blank name is logged as an error and the current video stays
                // unchanged.
                if (string.IsNullOrWhiteSpace(videoName))
                {
                    MvxBindingTrace.Trace(MvxTraceLevel.Error, "Couldn't fint video resource with name: {0}.", videoName);
                    return;
                }

                // For example, a bound name of "intro" becomes "intro.mp4".
                videoName = videoName + "." + VideoExtension;

                videoViewTexture.SetSourceVideo(videoName);
            }
            catch (Exception e)
            {
                MvxBindingTrace.Trace(MvxTraceLevel.Error, "Error in VideoViewTextureSrcBinding.SetValue with value '{0}' and error message {1}.", value, e.Message);
            }
        }

        protected override void SetValueImpl(object target, object value)
        {
        }

        public override Type TargetType => typeof(VideoViewTexture);
        public override MvxBindingMode DefaultMode => MvxBindingMode.OneWay;
    }
}
