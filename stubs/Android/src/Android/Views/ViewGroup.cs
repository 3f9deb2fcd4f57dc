// Stand-in for Mono.Android (not served): Android.Views.ViewGroup, a view that holds other views.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;

namespace Android.Views
{
    /// <summary>
    /// Keeps its children in order; a child added to an attached group is attached with it.
    /// </summary>
    public abstract class ViewGroup : View, IViewParent
    {
        private readonly List<View> _children = new List<View>();

        protected ViewGroup(Context context) : base(context)
        {
        }

        protected ViewGroup(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        protected ViewGroup(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        protected ViewGroup(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
        }

        protected ViewGroup(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public event EventHandler<ChildViewAddedEventArgs> ChildViewAdded;

        public event EventHandler<ChildViewRemovedEventArgs> ChildViewRemoved;

        public int ChildCount => _children.Count;

        public bool ClipChildren { get; set; } = true;

        public bool ClipToPadding { get; set; } = true;

        public bool TransitionGroup { get; set; }

        public bool ChildrenDrawingCacheEnabled { get; private set; }

        /// <summary>
        /// Only stores the flag; Android's version also turns each child's drawing cache on or off.
        /// </summary>
        protected void SetChildrenDrawingCacheEnabled(bool enabled) => ChildrenDrawingCacheEnabled = enabled;

        public void SetClipChildren(bool clipChildren) => ClipChildren = clipChildren;

        public void SetClipToPadding(bool clipToPadding) => ClipToPadding = clipToPadding;

        public bool DisallowInterceptTouchEvent { get; private set; }

        /// <summary>
        /// A child asks its parents not to take the touches it is handling.
        /// </summary>
        public virtual void RequestDisallowInterceptTouchEvent(bool disallowIntercept)
        {
            DisallowInterceptTouchEvent = disallowIntercept;
            Parent?.RequestDisallowInterceptTouchEvent(disallowIntercept);
        }

        public virtual View GetChildAt(int index) => index >= 0 && index < _children.Count ? _children[index] : null;

        public int IndexOfChild(View child) => _children.IndexOf(child);

        public virtual void AddView(View child) => AddView(child, -1);

        public virtual void AddView(View child, int index) =>
            AddView(child, index, child.LayoutParameters ?? GenerateDefaultLayoutParams());

        public virtual void AddView(View child, LayoutParams @params) => AddView(child, -1, @params);

        public virtual void AddView(View child, int width, int height)
        {
            var layoutParams = GenerateDefaultLayoutParams();
            layoutParams.Width = width;
            layoutParams.Height = height;
            AddView(child, -1, layoutParams);
        }

        /// <summary>
        /// A view has one parent: adding one that has a parent throws, as on Android.
        /// </summary>
        public virtual void AddView(View child, int index, LayoutParams @params)
        {
            if (child.Parent != null)
            {
                throw new Java.Lang.IllegalStateException("The specified child already has a parent. You must call removeView() on the child's parent first.");
            }

            child.LayoutParameters = CheckLayoutParams(@params) ? @params : GenerateLayoutParams(@params);
            // Android appends only for a negative index and throws IndexOutOfBoundsException past
            // the end; here any index beyond the count appends.
            if (index < 0 || index > _children.Count)
            {
                _children.Add(child);
            }
            else
            {
                _children.Insert(index, child);
            }

            child.Parent = this;
            if (IsAttachedToWindow)
            {
                child.DispatchAttachedToWindow();
            }

            OnViewAdded(child);
            ChildViewAdded?.Invoke(this, new ChildViewAddedEventArgs(this, child));
            RequestLayout();
        }

        public virtual void RemoveView(View view)
        {
            var index = _children.IndexOf(view);
            if (index >= 0)
            {
                RemoveViewAt(index);
            }
        }

        public virtual void RemoveViewAt(int index)
        {
            var child = _children[index];
            _children.RemoveAt(index);
            child.Parent = null;
            if (child.IsAttachedToWindow)
            {
                child.DispatchDetachedFromWindow();
            }

            OnViewRemoved(child);
            ChildViewRemoved?.Invoke(this, new ChildViewRemovedEventArgs(this, child));
            RequestLayout();
        }

        public virtual void RemoveAllViews()
        {
            while (_children.Count > 0)
            {
                RemoveViewAt(_children.Count - 1);
            }
        }

        /// <summary>
        /// The child moves to the end of the children, drawn over its siblings.
        /// </summary>
        public virtual void BringChildToFront(View child)
        {
            if (_children.Remove(child))
            {
                _children.Add(child);
                RequestLayout();
            }
        }

        public virtual void OnViewAdded(View child)
        {
        }

        public virtual void OnViewRemoved(View child)
        {
        }

        protected virtual bool CheckLayoutParams(LayoutParams p) => p != null;

        protected virtual LayoutParams GenerateDefaultLayoutParams() => new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);

        /// <summary>
        /// Android's base version returns p unchanged; this one copies it and gives defaults for
        /// null.
        /// </summary>
        protected virtual LayoutParams GenerateLayoutParams(LayoutParams p) => p == null ? GenerateDefaultLayoutParams() : new LayoutParams(p);

        public virtual LayoutParams GenerateLayoutParams(IAttributeSet attrs) => new LayoutParams(Context, attrs);

        protected abstract override void OnLayout(bool changed, int l, int t, int r, int b);

        protected void MeasureChildren(int widthMeasureSpec, int heightMeasureSpec)
        {
            foreach (var child in _children.ToArray())
            {
                if (child.Visibility != ViewStates.Gone)
                {
                    MeasureChild(child, widthMeasureSpec, heightMeasureSpec);
                }
            }
        }

        protected virtual void MeasureChild(View child, int parentWidthMeasureSpec, int parentHeightMeasureSpec)
        {
            // Null params fall back to defaults here; Android would throw NullPointerException.
            var lp = child.LayoutParameters ?? GenerateDefaultLayoutParams();
            child.Measure(
                GetChildMeasureSpec(parentWidthMeasureSpec, PaddingLeft + PaddingRight, lp.Width),
                GetChildMeasureSpec(parentHeightMeasureSpec, PaddingTop + PaddingBottom, lp.Height));
        }

        protected virtual void MeasureChildWithMargins(View child, int parentWidthMeasureSpec, int widthUsed, int parentHeightMeasureSpec, int heightUsed)
        {
            // Params that are not MarginLayoutParams are wrapped with zero margins here; Android
            // casts them and throws ClassCastException.
            var lp = child.LayoutParameters as MarginLayoutParams ?? new MarginLayoutParams(child.LayoutParameters ?? GenerateDefaultLayoutParams());
            child.Measure(
                GetChildMeasureSpec(parentWidthMeasureSpec, PaddingLeft + PaddingRight + lp.LeftMargin + lp.RightMargin + widthUsed, lp.Width),
                GetChildMeasureSpec(parentHeightMeasureSpec, PaddingTop + PaddingBottom + lp.TopMargin + lp.BottomMargin + heightUsed, lp.Height));
        }

        /// <summary>
        /// The spec a child gets from its parent's spec, the space already used and the size the
        /// child asks for (a size, MatchParent or WrapContent): its own size exactly, the parent's
        /// room as the parent has it (MatchParent) or at most that room (WrapContent); with no
        /// limit from the parent, the room goes along as a hint, as from Android 6.
        /// </summary>
        public static int GetChildMeasureSpec(int spec, int padding, int childDimension)
        {
            var specMode = MeasureSpec.GetMode(spec);
            var size = Math.Max(0, MeasureSpec.GetSize(spec) - padding);
            if (childDimension >= 0)
            {
                return MeasureSpec.MakeMeasureSpec(childDimension, MeasureSpecMode.Exactly);
            }

            var mode = specMode == MeasureSpecMode.Unspecified ? specMode
                : childDimension == LayoutParams.MatchParent ? specMode : MeasureSpecMode.AtMost;
            return MeasureSpec.MakeMeasureSpec(size, mode);
        }

        protected override void DispatchDraw(Canvas canvas)
        {
            // Every child is drawn, invisible or gone ones too, and nothing is clipped whatever
            // ClipChildren or ClipToPadding say; Android draws only visible or animating children
            // and clips them.
            foreach (var child in _children.ToArray())
            {
                canvas.Save();
                canvas.Translate(child.Left, child.Top);
                child.Draw(canvas);
                canvas.Restore();
            }
        }

        public virtual bool OnInterceptTouchEvent(MotionEvent ev) => false;

        internal override void DispatchAttachedToWindow()
        {
            base.DispatchAttachedToWindow();
            foreach (var child in _children.ToArray())
            {
                child.DispatchAttachedToWindow();
            }
        }

        internal override void DispatchDetachedFromWindow()
        {
            foreach (var child in _children.ToArray())
            {
                child.DispatchDetachedFromWindow();
            }

            base.DispatchDetachedFromWindow();
        }

        internal override View FindViewTraversal(Predicate<View> match)
        {
            if (match(this))
            {
                return this;
            }

            foreach (var child in _children.ToArray())
            {
                var found = child.FindViewTraversal(match);
                if (found != null)
                {
                    return found;
                }
            }

            return null;
        }

        /// <summary>
        /// Android returns null for View.NoId (-1) without searching; here the search runs for any
        /// id.
        /// </summary>
        public override View FindViewById(int id) => FindViewTraversal(v => v.Id == id);

        /// <summary>
        /// How big a child wants to be in its parent.
        /// </summary>
        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public const int FillParent = -1;
            public const int WrapContent = -2;

            public LayoutParams(int width, int height)
            {
                Width = width;
                Height = height;
            }

            public LayoutParams(LayoutParams source) : this(source.Width, source.Height)
            {
            }

            /// <summary>
            /// A layout's android:layout_width and android:layout_height.
            /// </summary>
            public LayoutParams(Context c, IAttributeSet attrs) : this(WrapContent, WrapContent)
            {
                Width = Size(c, attrs, "layout_width");
                Height = Size(c, attrs, "layout_height");
            }

            private static int Size(Context c, IAttributeSet attrs, string name)
            {
                // Attributes are read only from an XmlAttributeSet, and a missing size gives
                // WrapContent; Android throws when layout_width or layout_height is missing.
                var value = (attrs as XmlAttributeSet)?.Android(name);
                return value == null || value == "wrap_content" ? WrapContent
                    : value == "match_parent" || value == "fill_parent" ? MatchParent
                    : (int)c.Resources.Dimension(value);
            }

            public int Width { get; set; }

            public int Height { get; set; }
        }

        /// <summary>
        /// Layout params with the margins around the child.
        /// </summary>
        public class MarginLayoutParams : LayoutParams
        {
            public MarginLayoutParams(int width, int height) : base(width, height)
            {
            }

            public MarginLayoutParams(LayoutParams source) : base(source)
            {
                if (source is MarginLayoutParams margins)
                {
                    SetMargins(margins.LeftMargin, margins.TopMargin, margins.RightMargin, margins.BottomMargin);
                }
            }

            /// <summary>
            /// Margins stay zero because no layout_margin attribute is read, unlike Android.
            /// </summary>
            public MarginLayoutParams(Context c, IAttributeSet attrs) : base(c, attrs)
            {
            }

            public int LeftMargin { get; set; }

            public int TopMargin { get; set; }

            public int RightMargin { get; set; }

            public int BottomMargin { get; set; }

            /// <summary>
            /// Start and end always alias left and right here; Android keeps them apart and
            /// resolves them by layout direction.
            /// </summary>
            public int MarginStart
            {
                get => LeftMargin;
                set => LeftMargin = value;
            }

            public int MarginEnd
            {
                get => RightMargin;
                set => RightMargin = value;
            }

            public void SetMargins(int left, int top, int right, int bottom)
            {
                LeftMargin = left;
                TopMargin = top;
                RightMargin = right;
                BottomMargin = bottom;
            }
        }

        public class ChildViewAddedEventArgs : EventArgs
        {
            public ChildViewAddedEventArgs(View parent, View child)
            {
                Parent = parent;
                Child = child;
            }

            public View Parent { get; }

            public View Child { get; }
        }

        public class ChildViewRemovedEventArgs : EventArgs
        {
            public ChildViewRemovedEventArgs(View parent, View child)
            {
                Parent = parent;
                Child = child;
            }

            public View Parent { get; }

            public View Child { get; }
        }
    }
}
