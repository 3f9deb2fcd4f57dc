/*
 * Shows a card whose video replaces the inherited icon, sized to a fixed 5:4 width-to-height
 * ratio. The constructor creates the video view, then sets its layout, then its bindings. That
 * order matters because the layout step reads the video view's layout parameters. The video source
 * comes from the view model's VideoClip once a binding context is present.
 */
using Android.Content;
using Android.OS;
using Android.Views;
using Gandalf.Droid.Areas.Personal.Learning;
using Gandalf.Droid.Extensions;
using Gandalf.Droid.Shared.TalriVia;
using Gandalf.Droid.Shared.ViewControls;
using Gandalf.ViewModels.Common.Pages;
using MvvmCross.Binding.BindingContext;

namespace Gandalf.Droid.Areas.Personal.RFU.CellViews
{
    public class RebootAnimationPageElementCell : CardImagePageElementCell
    {
        VideoViewTexture _video;

        public RebootAnimationPageElementCell(Context context) : base(context)
        {
            Initialize();
        }

        void Initialize()
        {
            // The video must exist before SetupLayouts runs, because that step casts its
            // LayoutParameters. It is added to the inherited _card rather than to the cell itself.
            _video = _card.InitAndAdd<VideoViewTexture>();
            SetupLayouts();
            SetupBindings();
        }

        void SetupLayouts()
        {            
            // The inherited icon is hidden so that the video takes its place on the card.
            _icon.Visibility = ViewStates.Gone;
            // A margin of 20 is converted to pixels for this device's density and applied to all
            // four sides of the video.
            var margin = Context.GetPxValue(20);
            ((ViewGroup.MarginLayoutParams)_video.LayoutParameters).SetMargins(margin, margin, margin, margin);
        }

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            // The cell's height is forced to four fifths of the given width, whatever height the
            // parent asked for. For example, a width of 1000 px gives an exact height of 800 px.
            // The video is measured with the same specs before the base measure runs.
            heightMeasureSpec = MeasureSpec.MakeMeasureSpec(MeasureSpec.GetSize(widthMeasureSpec) * 4 / 5, MeasureSpecMode.Exactly);
            _video.Measure(widthMeasureSpec, heightMeasureSpec);
            base.OnMeasure(widthMeasureSpec, heightMeasureSpec);
        }

        void SetupBindings()
        {
            // DelayBind defers building the bindings until a data context is set on the cell.
            this.DelayBind(() =>
            {
                var set = this.CreateBindingSet<RebootAnimationPageElementCell, RebootAnimationPageElementViewModel>();

                set.Bind(_video)
                   .For("VideoViewTextureSrc")
                   .To(vm => vm.VideoClip);

                set.Apply();
            });
        }
    }
}
