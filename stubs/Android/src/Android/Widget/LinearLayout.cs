// Stand-in for Mono.Android (not served): Android.Widget.LinearLayout, children in a row or a column.
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Graphics.Drawables;

namespace Android.Widget
{
    /// <summary>
    /// Children follow each other along the orientation, each at its measured size.
    /// </summary>
    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context)
        {
        }

        public LinearLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            if ((attrs as XmlAttributeSet)?.Android("orientation") == "vertical")
            {
                Orientation = Orientation.Vertical;
            }
        }

        /// <summary>
        /// The attributes, android:orientation among them, are ignored by this stub, unlike
        /// Android, which reads them in every constructor that is given attributes.
        /// </summary>
        public LinearLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        public LinearLayout(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
        }

        protected LinearLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public Orientation Orientation { get; set; } = Orientation.Horizontal;

        /// <summary>
        /// This stub never uses it in measuring, and shares always come from the sum of the
        /// children's weights, unlike Android, where a positive weight sum takes its place.
        /// </summary>
        public float WeightSum { get; set; } = -1f;

        public GravityFlags Gravity { get; private set; } = GravityFlags.Start | GravityFlags.Top;

        /// <summary>
        /// Only stored: this stub does not move children by it, unlike Android.
        /// </summary>
        public void SetGravity(GravityFlags gravity) => Gravity = gravity;

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec) =>
            LinearStack.Measure(this, Orientation == Orientation.Vertical, widthMeasureSpec, heightMeasureSpec, SetMeasuredDimension);

        protected override void OnLayout(bool changed, int l, int t, int r, int b) => LinearStack.Layout(this, Orientation == Orientation.Vertical);

        protected override bool CheckLayoutParams(ViewGroup.LayoutParams p) => p is LayoutParams;

        protected override ViewGroup.LayoutParams GenerateDefaultLayoutParams() =>
            Orientation == Orientation.Vertical
                ? new LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent)
                : new LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);

        protected override ViewGroup.LayoutParams GenerateLayoutParams(ViewGroup.LayoutParams p) => new LayoutParams(p);

        public override ViewGroup.LayoutParams GenerateLayoutParams(IAttributeSet attrs) => new LayoutParams(Context, attrs);

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height)
            {
            }

            public LayoutParams(int width, int height, float weight) : base(width, height)
            {
                Weight = weight;
            }

            public LayoutParams(ViewGroup.LayoutParams source) : base(source)
            {
                if (source is LayoutParams linear)
                {
                    Weight = linear.Weight;
                    Gravity = linear.Gravity;
                }
            }

            /// <summary>
            /// A layout's android:layout_weight too.
            /// </summary>
            public LayoutParams(Context c, IAttributeSet attrs) : base(c, attrs)
            {
                if ((attrs as XmlAttributeSet)?.Android("layout_weight") is string weight)
                {
                    Weight = float.Parse(weight, System.Globalization.CultureInfo.InvariantCulture);
                }
            }

            public float Weight { get; set; }

            public GravityFlags Gravity { get; set; } = (GravityFlags)(-1);
        }

        public Drawable DividerDrawable { get; private set; }

        public void SetDividerDrawable(Drawable divider) => DividerDrawable = divider;

        public ShowDividers ShowDividers { get; set; }
    }
}
