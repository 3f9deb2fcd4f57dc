/*
 * A view that paints a blurred black shadow cast by rectangles placed just outside its own edges,
 * with alpha 70 of 255, a 5 dip blur and a 4 dip downward shift. The boolean properties choose
 * which edges get a rectangle. OnDraw rebuilds the path from those flags and the current size on
 * every draw.
 */
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Util;
using Android.Graphics;

namespace Gandalf.Droid.Shared.Graphics
{
	[Register("DropShadow")]
	public class DropShadow : View
	{
		Paint Paint = new Paint();

		public DropShadow(Context context) : base(context)
		{
			Initialize();
		}

		public DropShadow(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			Initialize();
		}

		public DropShadow(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
		{
			Initialize();
		}

		void Initialize()
		{
			// Switches to a software layer, where SetShadowLayer is honoured for shapes as well as
			// for text.
			SetLayerType(LayerType.Software, null);

			// Dip values are truncated to whole pixels by the int casts.
			var offsetY = (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, 4, Context.Resources.DisplayMetrics);
			var radius = (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, 5, Context.Resources.DisplayMetrics);
			var alpha = 70;

			Paint.SetShadowLayer(radius, 0, offsetY, Android.Graphics.Color.Argb(alpha, 0, 0, 0));
			Paint.AntiAlias = true;
		}

		protected override void OnDraw(Canvas canvas)
		{
			var toppadding = (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, 20, Context.Resources.DisplayMetrics);
			var sidepadding = (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, 10, Context.Resources.DisplayMetrics);
			var bottompadding = (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, 22, Context.Resources.DisplayMetrics);

			// The strips are 20 dip above the view and 10 dip to either side. The top strip's
			// right edge and the side strips' bottoms extend by the 22 dip bottom padding.
			var topRect = new Rect(-sidepadding, -toppadding, (Width + bottompadding), 0);
			var rightRect = new Rect(Width, -toppadding, (Width + sidepadding), (Height + bottompadding));
			var leftRect = new Rect(-sidepadding, -toppadding, 0, (Height + bottompadding));

			Android.Graphics.Path path = new Android.Graphics.Path();

			// The flags are tested in order and the first true one wins, so IsLeftTopShadow
			// overrides the other two. With none set, only the top strip is drawn.
			if (IsLeftTopShadow)
			{
				path.AddRect(new RectF(leftRect), Android.Graphics.Path.Direction.Cw);
				path.AddRect(new RectF(topRect), Android.Graphics.Path.Direction.Cw);
			}
			else if (IsLeftTopRightShadow)
			{
				path.AddRect(new RectF(leftRect), Android.Graphics.Path.Direction.Cw);
				path.AddRect(new RectF(topRect), Android.Graphics.Path.Direction.Cw);
				path.AddRect(new RectF(rightRect), Android.Graphics.Path.Direction.Cw);
			}
			else if (IsTopRightShadow)
			{
				path.AddRect(new RectF(topRect), Android.Graphics.Path.Direction.Cw);
				path.AddRect(new RectF(rightRect), Android.Graphics.Path.Direction.Cw);
			}
			else
			{
				path.AddRect(new RectF(topRect), Android.Graphics.Path.Direction.Cw);
			}

			canvas.DrawPath(path, Paint);
		}

		public bool IsLeftTopShadow { get; set; }
		public bool IsLeftTopRightShadow { get; set; }
		public bool IsTopRightShadow { get; set; }
	}
}
