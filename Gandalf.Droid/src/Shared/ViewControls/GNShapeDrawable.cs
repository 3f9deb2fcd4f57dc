/*
 * Shape drawable that requests a redraw of itself on each state change.
 */
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Graphics.Drawables.Shapes;
using Android.Runtime;

namespace Gandalf.Droid.Shared.ViewControls
{
	//just to make sure states are properly painted
	[Register("gandalf/droid/shared/viewcontrols/GNShapeDrawable")]
	public class GNShapeDrawable : ShapeDrawable
	{
		public GNShapeDrawable(Shape s) : base(s) { }

		protected override bool OnStateChange(int[] state)
		{
			var retVal = base.OnStateChange(state);
			// The redraw is requested whatever the base call returns, and that base result is
			// still passed back to the caller.
			InvalidateSelf();
			return retVal;
		}
	}
}
