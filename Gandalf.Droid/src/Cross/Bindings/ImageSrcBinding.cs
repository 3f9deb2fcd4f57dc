/*
 * Loads an image into an ImageView from a drawable resource name bound one way from the view
 * model. The name is resolved to a resource id through DrawableHelper, the drawable is fetched
 * with the view's context, and any exception along the way is caught and written to the binding
 * trace instead of reaching the binding engine.
 */
using System;
using Android.Graphics.Drawables;
using Android.Support.V4.Content;
using Android.Widget;
using Gandalf.Droid.Extensions;
using MvvmCross.Binding;
using MvvmCross.Binding.Droid.Target;
using MvvmCross.Platform.Platform;

namespace Gandalf.Droid.Cross.Bindings
{
    public class ImageSrcBinding : MvxAndroidTargetBinding
    {
        readonly ImageView ImageView;
        
        public ImageSrcBinding(ImageView imageView) : base(imageView)
        {
            ImageView = imageView;
        }

        public override void SetValue(object value)
        {
            try
            {
                var drawableName = (string) value;
                
                // A null, empty or blank name clears the image instead of looking anything up.
                if (string.IsNullOrWhiteSpace(drawableName))
                {
                    ImageView.SetImageDrawable(null);
                    return;
                }
                
                // An id of 0 means no drawable has that name; here it is only logged.
                var resourceId = DrawableHelper.GetDrawableId(drawableName);
                if (resourceId == 0)
                {
                    MvxBindingTrace.Trace(MvxTraceLevel.Error, "Couldn't fint image drawable with name: {0}.", drawableName);
                }

                using (var drawable = ContextCompat.GetDrawable(ImageView.Context, resourceId))
                {
                    ImageView.SetImageDrawable(drawable);
                }
            }
            catch (Exception e)
            {
                MvxBindingTrace.Trace(MvxTraceLevel.Error, "Error in ImageSrcBinding.SetValue with value '{0}' and error message {1}.", value, e.Message);
            }
        }

        protected override void SetValueImpl(object target, object value)
        {
        }

        public override Type TargetType => typeof(ImageView);
        public override MvxBindingMode DefaultMode => MvxBindingMode.OneWay;
    }
}
