/*
 * Builds StateListDrawables that pair one drawable for the selected or pressed state with a
 * fallback for every other state.
 */
using System;
using Android.Graphics.Drawables;

namespace Gandalf.Droid.Shared.Graphics
{
	public static class StateListDrawableFactory
	{
		public static StateListDrawable CreateSelectedList(Drawable defaultDrawable, Drawable selectedDrawable)
		{
			var result = new StateListDrawable();
			// StateListDrawable uses the first entry whose states match, so the specific state
			// must come before the fallback.
			result.AddState(new[] { Android.Resource.Attribute.StateSelected }, selectedDrawable);
			// A negated state matches when that state is absent, so this entry catches any state
			// set the first entry did not.
			result.AddState(new[] { -Android.Resource.Attribute.StateEmpty }, defaultDrawable);
			return result;
		}

		public static StateListDrawable CreatePressedList(Drawable defaultDrawable, Drawable pressedDrawable)
		{
			var result = new StateListDrawable();
			result.AddState(new[] { Android.Resource.Attribute.StatePressed }, pressedDrawable);

			// required to work specially on Theme.Material
			result.AddState(new[] { -Android.Resource.Attribute.StateEmpty }, defaultDrawable);
			return result;
		}
	}
}
