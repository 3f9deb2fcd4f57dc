/*
 * View helpers that apply shared ROS styling: horizontal padding from the ros_extra_global_margin
 * dimension, an always-visible rounded scrollbar handle, and a lookup of the first WebView among a
 * list's children.
 */
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Graphics.Drawables.Shapes;
using Android.Views;
using Android.Webkit;
using Android.Widget;

namespace Gandalf.Droid.Extensions
{
    public static class RosExtensions
    {
        public static void SetROSLeftRightPadding(this View view)
        {
            var padding = view.GetROSLeftRightPadding();
            // Top and bottom padding are set to 0, replacing whatever the view had.
            view.SetPadding(padding, 0, padding, 0);
        }

        public static int GetROSLeftRightPadding(this View view)
        {
            return view.Resources.GetDimensionPixelSize(Resource.Dimension.ros_extra_global_margin);
        }

        public static void SetROSScrollBar(this View view)
        {
            var context = view.Context;

            view.VerticalScrollBarEnabled = true;
            view.ScrollbarFadingEnabled = false;

            var handleRadius = context.GetPxValue(4);
            // RoundRectShape takes an x and a y radius for each of the four corners, hence eight
            // equal values.
            var outerRadii = new float[] { handleRadius, handleRadius, handleRadius, handleRadius, handleRadius, handleRadius, handleRadius, handleRadius };
            var outerRoundShape = new RoundRectShape(outerRadii, new RectF(), null);

            var scrollbarHandle = new ShapeDrawable(outerRoundShape);
            scrollbarHandle.Paint.Color = Color.Black;
            // Alpha runs from 0 to 255, so 102 leaves the black handle partly transparent.
            scrollbarHandle.Paint.Alpha = 102;
            scrollbarHandle.SetIntrinsicWidth(context.GetPxValue(4));

            var layers = new Drawable[] { scrollbarHandle };
            var layerScrollbarHandle = new LayerDrawable(layers);
            // The right inset pulls the handle in from the view's edge by GetPxValue(2).
            layerScrollbarHandle.SetLayerInset(0, 0, 0, context.GetPxValue(2), 0);

            view.SetScrollbarDrawable(layerScrollbarHandle);
        }

        public static WebView FindWebViewInList(this AbsListView listView)
        {
            // ChildCount covers only attached children, which in a list view are the rows
            // currently on screen, so an off-screen WebView yields null.
            for (int i = 0; i < listView.ChildCount; i++)
            {
                if (listView.GetChildAt(i) is WebView webView)
                {
                    return webView;
                }
            }

            return null;
        }
    }
}
