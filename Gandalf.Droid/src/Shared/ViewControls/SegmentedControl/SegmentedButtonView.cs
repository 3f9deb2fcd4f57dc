using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Widget;

namespace Gandalf.Droid.Shared.ViewControls.SegmentedControl
{
    /// <summary>
    /// One segment of the segmented control: a clickable text whose colours and background follow
    /// its selected state.
    /// </summary>
    [Register("gandalf/droid/shared/viewcontrols/segmentedcontrol/SegmentedButtonView")]
    public class SegmentedButtonView : TextView
    {
        public SegmentedButtonView(Context context) : this(context, null)
        {
        }

        public SegmentedButtonView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Clickable = true;
            SetSingleLine(true);
        }
    }
}
