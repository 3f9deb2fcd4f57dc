/*
 * A one-pixel-high rectangle filled with the light theme's divider colour, wrapped in an
 * InsetDrawable so it sits indented from the sides of whatever it separates.
 */
using Android.Content;
using Android.Graphics.Drawables;
using Android.Graphics.Drawables.Shapes;
using Gandalf.Droid.Extensions;

namespace Gandalf.Droid.Shared.Graphics.Drawables
{
	public class ListDividerDrawable : InsetDrawable
	{
		/// <summary>
		/// Default insets are 30 units on the left and 15 on the right, converted through
		/// GetPxValue, with none at top or bottom.
		/// </summary>
		public ListDividerDrawable(Context context) :
		base(new DividerDrawable(context), context.GetPxValue(30), 0, context.GetPxValue(15), 0)
		{
		}

		public ListDividerDrawable(Context context, int left, int top, int right, int bottom) :
			base(new DividerDrawable(context), left, top, right, bottom)
		{
		}

		public class DividerDrawable : ShapeDrawable
		{
			public DividerDrawable(Context context) : base(new RectShape())
			{
				SetIntrinsicHeight(context.GetPxValue(1));
				Paint.Color = SharedThemeManager.LightTheme.Divider.ToDroidColor();
			}
		}
	}
}
