// Stand-in for Mono.Android (not served): Android.Widget.RelativeLayout, children placed by rules.
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    /// <summary>
    /// Keeps each child's rules; the host places every child at the top left, inside the padding
    /// and its margins.
    /// </summary>
    public class RelativeLayout : ViewGroup
    {
        public const int True = -1;

        public RelativeLayout(Context context) : base(context)
        {
        }

        public RelativeLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public RelativeLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        public RelativeLayout(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
        }

        protected RelativeLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public GravityFlags Gravity { get; private set; } = GravityFlags.Start | GravityFlags.Top;

        public void SetGravity(GravityFlags gravity) => Gravity = gravity;

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec) =>
            OverlayLayout.Measure(this, widthMeasureSpec, heightMeasureSpec, SetMeasuredDimension);

        protected override void OnLayout(bool changed, int l, int t, int r, int b) => OverlayLayout.Layout(this);

        protected override bool CheckLayoutParams(ViewGroup.LayoutParams p) => p is LayoutParams;

        protected override ViewGroup.LayoutParams GenerateDefaultLayoutParams() => new LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);

        protected override ViewGroup.LayoutParams GenerateLayoutParams(ViewGroup.LayoutParams p) => new LayoutParams(p);

        public override ViewGroup.LayoutParams GenerateLayoutParams(IAttributeSet attrs) => new LayoutParams(Context, attrs);

        public new class LayoutParams : MarginLayoutParams
        {
            private readonly int[] _rules = new int[22];

            public LayoutParams(int width, int height) : base(width, height)
            {
            }

            public LayoutParams(ViewGroup.LayoutParams source) : base(source)
            {
                if (source is LayoutParams relative)
                {
                    Array.Copy(relative._rules, _rules, _rules.Length);
                }
            }

            /// <summary>
            /// Rules are not read from the attributes here, unlike Android, which takes
            /// layout_below, layout_alignParentTop and the like from them.
            /// </summary>
            public LayoutParams(Context c, IAttributeSet attrs) : base(c, attrs)
            {
            }

            public void AddRule(LayoutRules verb) => _rules[(int)verb] = True;

            public void AddRule(LayoutRules verb, int subject) => _rules[(int)verb] = subject;

            public void RemoveRule(LayoutRules verb) => _rules[(int)verb] = 0;

            /// <summary>
            /// Gives back a copy, so changing it leaves the rules as they are; Android's getRules
            /// returns the array the params themselves use.
            /// </summary>
            public int[] GetRules() => (int[])_rules.Clone();
        }
    }
}
