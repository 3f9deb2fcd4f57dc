/*
 * Builds one image row of a page in code: a vertical layout that fills the width and centres its
 * content horizontally, with the side padding of SetROSLeftRightPadding and one wrap-sized image
 * control that has GetPxValue(8) margins above and below. The image control is bound to the view
 * model's Image.
 */
using Android.Content;
using Android.Views;
using Android.Widget;
using Gandalf.Droid.Extensions;
using Gandalf.Droid.Shared.TalriVia;
using Gandalf.Droid.Shared.ViewControls;
using Gandalf.ViewModels.Common.Pages;
using MvvmCross.Binding.BindingContext;
using static Android.Views.ViewGroup.LayoutParams;

namespace Gandalf.Droid.Areas.Personal.ROS.CellViews
{
    /// <summary>
    /// An image row of a page: the image, centred (the one content mode the pages use).
    /// </summary>
    public class RosImageView : BindableLinearLayout
    {
        private ImageControl _image;

        public RosImageView(Context context) : base(context)
        {
            Initialize();
        }

        void Initialize()
        {
            Orientation = Orientation.Vertical;
            SetGravity(GravityFlags.CenterHorizontal);
            this.AddLinearLayoutParams(MatchParent, WrapContent);
            this.SetROSLeftRightPadding();

            _image = this.InitAndAdd<ImageControl>();
            _image.AddLinearLayoutParams(WrapContent, WrapContent)
                  .AppendMargins(0, Context.GetPxValue(8), 0, Context.GetPxValue(8));

            // DelayBind holds back the binding set until the row has a binding context, so the row
            // can be built before its ImagePageElementViewModel is assigned.
            this.DelayBind(() =>
            {
                var set = this.CreateBindingSet<RosImageView, ImagePageElementViewModel>();
                set.Bind(_image).To(vm => vm.Image);
                set.Apply();
            });
        }
    }
}
