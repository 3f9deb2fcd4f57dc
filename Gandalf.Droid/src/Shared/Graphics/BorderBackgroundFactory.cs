/*
 * Builds background drawables that show a thin border line along the top, the bottom or both edges
 * of a view. Each method stacks two solid rectangles in a LayerDrawable: a border-colored one
 * covering the whole bounds, and a fill-colored one on top of it. The fill is inset by one
 * density-independent pixel on the bordered edges, so the border color shows only in that strip.
 * The three methods differ only in which edges get the inset.
 */
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;

namespace Gandalf.Droid.Shared.Graphics
{
    /// <summary>
    /// Factory for bordered background drawables.
    /// </summary>
    public static class BorderBackgroundFactory
    {
        /// <summary>
        /// Creates only a border in the bottom part of the view.
        /// </summary>
        public static Drawable BottomBackground(GNColor fill, GNColor border, Android.Content.Context context)
        {
            ShapeDrawable borderDrawable = new ShapeDrawable(new Android.Graphics.Drawables.Shapes.RectShape());
            borderDrawable.Paint.Color = new Color(border.Red, border.Green, border.Blue, border.Alpha);

            ShapeDrawable fillDrawable = new ShapeDrawable(new Android.Graphics.Drawables.Shapes.RectShape());
            fillDrawable.Paint.Color = new Color(fill.Red, fill.Green, fill.Blue, fill.Alpha);

            // Layers draw in array order, so the fill at index 1 paints over the border at index
            // 0; swapping them would hide the fill.
            LayerDrawable layerDrawable = new LayerDrawable(new Drawable[] { borderDrawable, fillDrawable });
            // Converts 1 dip to pixels using the screen density and truncates, so a density of 2.0
            // gives 2 and a density of 1.5 gives 1.
            int borderWidthPx = (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, 1, context.Resources.DisplayMetrics);
            layerDrawable.SetLayerInset(0, 0, 0, 0, 0);
            // The arguments are index, left, top, right and bottom; only the bottom is inset,
            // leaving a borderWidthPx strip of border color below the fill.
            layerDrawable.SetLayerInset(1, 0, 0, 0, borderWidthPx);

            return layerDrawable;
        }

        /// <summary>
        /// Creates only a border in the top part of the view.
        /// </summary>
        public static Drawable TopBorderBackground(GNColor fill, GNColor border, Android.Content.Context context)
        {
            ShapeDrawable borderDrawable = new ShapeDrawable(new Android.Graphics.Drawables.Shapes.RectShape());
            borderDrawable.Paint.Color = new Color(border.Red, border.Green, border.Blue, border.Alpha);

            ShapeDrawable fillDrawable = new ShapeDrawable(new Android.Graphics.Drawables.Shapes.RectShape());
            fillDrawable.Paint.Color = new Color(fill.Red, fill.Green, fill.Blue, fill.Alpha);

            LayerDrawable layerDrawable = new LayerDrawable(new Drawable[] { borderDrawable, fillDrawable });
            int borderWidthPx = (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, 1, context.Resources.DisplayMetrics);
            layerDrawable.SetLayerInset(0, 0, 0, 0, 0);
            // The fill is inset only from the top, so the strip of border color appears above it.
            layerDrawable.SetLayerInset(1, 0, borderWidthPx, 0, 0);

            return layerDrawable;
        }

        /// <summary>
        /// Create borders both in top and bottom.
        /// </summary>
        public static Drawable TopBottomBorderBackground(GNColor fill, GNColor border, Android.Content.Context context)
        {
            ShapeDrawable borderDrawable = new ShapeDrawable(new Android.Graphics.Drawables.Shapes.RectShape());
            borderDrawable.Paint.Color = new Color(border.Red, border.Green, border.Blue, border.Alpha);

            ShapeDrawable fillDrawable = new ShapeDrawable(new Android.Graphics.Drawables.Shapes.RectShape());
            fillDrawable.Paint.Color = new Color(fill.Red, fill.Green, fill.Blue, fill.Alpha);

            LayerDrawable layerDrawable = new LayerDrawable(new Drawable[] { borderDrawable, fillDrawable });
            int borderWidthPx = (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, 1, context.Resources.DisplayMetrics);
            layerDrawable.SetLayerInset(0, 0, 0, 0, 0);
            // Top and bottom are inset equally, so a view 40 px tall with a 2 px border shows 36
            // px of fill.
            layerDrawable.SetLayerInset(1, 0, borderWidthPx, 0, borderWidthPx);

            return layerDrawable;
        }
    }
}
