// Stand-in for Mono.Android (not served): Android.Views.View, a rectangle of the screen with its state.
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Util;

namespace Android.Views
{
    /// <summary>
    /// A view keeps what is set on it. Measuring and laying out run the view's own OnMeasure and
    /// OnLayout; drawing runs OnDraw on the canvas it is given. Nothing reaches a screen.
    /// </summary>
    public class View : Java.Lang.Object
    {
        private readonly Dictionary<int, Java.Lang.Object> _keyedTags = new Dictionary<int, Java.Lang.Object>();
        private ViewStates _visibility = ViewStates.Visible;
        private ViewGroup.LayoutParams _layoutParameters;
        private IOnClickListener _onClickListener;
        private IOnTouchListener _onTouchListener;
        private Drawable _background;
        private ViewPropertyAnimator _animator;
        private ViewTreeObserver _treeObserver;

        public View(Context context)
        {
            Context = context;
        }

        public View(Context context, IAttributeSet attrs) : this(context)
        {
            ReadAttributes(attrs);
        }

        /// <summary>
        /// defStyleAttr is dropped here; Android takes the attributes' defaults from that style.
        /// </summary>
        public View(Context context, IAttributeSet attrs, int defStyleAttr) : this(context)
        {
            ReadAttributes(attrs);
        }

        public View(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : this(context)
        {
            ReadAttributes(attrs);
        }

        /// <summary>
        /// A layout's android:id, android:visibility and android:background.
        /// </summary>
        private void ReadAttributes(IAttributeSet attrs)
        {
            if (!(attrs is XmlAttributeSet xml))
            {
                return;
            }

            // Only id, visibility and background are read; Android also reads padding, minimum
            // size, alpha, clickable and focusable from the layout.
            var table = Resources.Table;
            if (xml.Android("id") != null)
            {
                Id = table.Resolve(xml.Android("id"));
            }

            if (xml.Android("visibility") != null)
            {
                _visibility = VisibilityOf(xml.Android("visibility"));
            }

            if (xml.Android("background") != null)
            {
                _background = Resources.GetDrawable(table.Resolve(xml.Android("background")), null);
            }
        }

        internal static ViewStates VisibilityOf(string value) =>
            value == "gone" ? ViewStates.Gone : value == "invisible" ? ViewStates.Invisible : ViewStates.Visible;

        internal void DispatchFinishInflate() => OnFinishInflate();

        protected View(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        private EventHandler _click;

        /// <summary>
        /// A view that hears clicks is clickable, as with a click listener.
        /// </summary>
        public event EventHandler Click
        {
            add
            {
                Clickable = true;
                _click += value;
            }

            remove => _click -= value;
        }

        /// <summary>
        /// Adding a handler leaves LongClickable as it is; on Android, a long click listener makes
        /// the view long clickable.
        /// </summary>
        public event EventHandler<LongClickEventArgs> LongClick;

        public event EventHandler<TouchEventArgs> Touch;

        public event EventHandler<LayoutChangeEventArgs> LayoutChange;

        public interface IOnClickListener
        {
            void OnClick(View v);
        }

        public interface IOnTouchListener
        {
            bool OnTouch(View v, MotionEvent e);
        }

        public Context Context { get; }

        public Resources Resources => Context?.Resources ?? Application.Context.Resources;

        public virtual int Id { get; set; } = NoId;

        public const int NoId = -1;

        public virtual Java.Lang.Object Tag { get; set; }

        public virtual ViewStates Visibility
        {
            get => _visibility;
            set
            {
                if (_visibility == value)
                {
                    return;
                }

                _visibility = value;
                OnVisibilityChanged(this, value);
                RequestLayout();
            }
        }

        public virtual bool Enabled { get; set; } = true;

        public virtual bool Selected { get; set; }

        public virtual bool Activated { get; set; }

        public virtual bool Pressed { get; set; }

        public virtual bool Clickable { get; set; }

        public virtual bool LongClickable { get; set; }

        public virtual bool Focusable { get; set; }

        public virtual bool FocusableInTouchMode { get; set; }

        public virtual bool IsFocused { get; private set; }

        public virtual string ContentDescription { get; set; }

        public virtual float Alpha { get; set; } = 1f;

        public virtual float TranslationX { get; set; }

        public virtual float TranslationY { get; set; }

        public virtual float TranslationZ { get; set; }

        public virtual float Elevation { get; set; }

        public virtual float ScaleX { get; set; } = 1f;

        public virtual float ScaleY { get; set; } = 1f;

        public virtual float Rotation { get; set; }

        public virtual float PivotX { get; set; }

        public virtual float PivotY { get; set; }

        public virtual float X
        {
            get => Left + TranslationX;
            set => TranslationX = value - Left;
        }

        public virtual float Y
        {
            get => Top + TranslationY;
            set => TranslationY = value - Top;
        }

        public virtual ViewGroup.LayoutParams LayoutParameters
        {
            get => _layoutParameters;
            set
            {
                _layoutParameters = value;
                RequestLayout();
            }
        }

        public IViewParent Parent { get; internal set; }

        public View RootView
        {
            get
            {
                var view = this;
                while (view.Parent is View parent)
                {
                    view = parent;
                }

                return view;
            }
        }

        public bool IsAttachedToWindow { get; private set; }

        /// <summary>
        /// The bounds in the parent; setting one side moves it alone, as on Android.
        /// </summary>
        public int Left { get; set; }

        public int Top { get; set; }

        public int Right { get; set; }

        public int Bottom { get; set; }

        public int Width => Right - Left;

        public int Height => Bottom - Top;

        /// <summary>
        /// The measured size: what OnMeasure set, without the state bits above the size's 24 bits.
        /// </summary>
        public int MeasuredWidth => MeasuredWidthAndState & MeasuredSizeMask;

        public int MeasuredHeight => MeasuredHeightAndState & MeasuredSizeMask;

        private const int MeasuredSizeMask = 0x00ffffff;

        public int MeasuredWidthAndState { get; private set; }

        public int MeasuredHeightAndState { get; private set; }

        public int PaddingLeft { get; private set; }

        public int PaddingTop { get; private set; }

        public int PaddingRight { get; private set; }

        public int PaddingBottom { get; private set; }

        public int MinimumWidth { get; private set; }

        public int MinimumHeight { get; private set; }

        public bool IsLayoutRequested { get; private set; } = true;

        public virtual Drawable Background
        {
            get => _background;
            set => _background = value;
        }

        public bool IsShown
        {
            get
            {
                View view = this;
                while (view != null)
                {
                    if (view.Visibility != ViewStates.Visible)
                    {
                        return false;
                    }

                    view = view.Parent as View;
                }

                return IsAttachedToWindow;
            }
        }

        public Animations.Animation Animation { get; private set; }

        /// <summary>
        /// One animator per view, as on Android: a new Animate() call goes on with it.
        /// </summary>
        public ViewPropertyAnimator Animate() => _animator ??= new ViewPropertyAnimator(this);

        public void StartAnimation(Animations.Animation animation)
        {
            Animation?.Stop();
            Animation = animation;
            // The timer starts here even if the view is never drawn or attached; on Android the
            // animation starts with the first frame drawn.
            animation.Run();
        }

        public void ClearAnimation()
        {
            Animation?.Stop();
            Animation = null;
        }

        public Java.Lang.Object GetTag(int key) => _keyedTags.TryGetValue(key, out var tag) ? tag : null;

        public void SetTag(int key, Java.Lang.Object tag) => _keyedTags[key] = tag;

        public void SetBackgroundColor(Color color) => Background = new ColorDrawable(color);

        public void SetBackgroundResource(int resId) => Background = resId == 0 ? null : Context.GetDrawable(resId);

        public void SetBackgroundDrawable(Drawable background) => Background = background;

        public virtual void SetPadding(int left, int top, int right, int bottom)
        {
            PaddingLeft = left;
            PaddingTop = top;
            PaddingRight = right;
            PaddingBottom = bottom;
            RequestLayout();
        }

        /// <summary>
        /// Unlike Android's setMinimumWidth and setMinimumHeight, these two do not call
        /// RequestLayout.
        /// </summary>
        public void SetMinimumWidth(int minWidth) => MinimumWidth = minWidth;

        public void SetMinimumHeight(int minHeight) => MinimumHeight = minHeight;

        public virtual void SetOnClickListener(IOnClickListener listener)
        {
            Clickable = true;
            _onClickListener = listener;
        }

        public void SetOnTouchListener(IOnTouchListener listener) => _onTouchListener = listener;

        /// <summary>
        /// Runs the click listener and the Click handlers, and tells whether there was any.
        /// </summary>
        public virtual bool PerformClick()
        {
            var handlers = _click;
            _onClickListener?.OnClick(this);
            handlers?.Invoke(this, EventArgs.Empty);
            return _onClickListener != null || handlers != null;
        }

        public virtual bool PerformLongClick()
        {
            var handlers = LongClick;
            if (handlers == null)
            {
                return false;
            }

            var args = new LongClickEventArgs(true);
            handlers(this, args);
            return args.Handled;
        }

        /// <summary>
        /// The touch listener and Touch handlers see the event first; what they leave goes to
        /// OnTouchEvent.
        /// </summary>
        public virtual bool DispatchTouchEvent(MotionEvent e)
        {
            // A disabled view stops before the listener and OnTouchEvent; on Android, OnTouchEvent
            // still runs and a disabled clickable view takes the touch without acting.
            if (!Enabled)
            {
                return false;
            }

            if (_onTouchListener != null && _onTouchListener.OnTouch(this, e))
            {
                return true;
            }

            var handlers = Touch;
            if (handlers != null)
            {
                var args = new TouchEventArgs(true, e);
                handlers(this, args);
                if (args.Handled)
                {
                    return true;
                }
            }

            return OnTouchEvent(e);
        }

        /// <summary>
        /// A clickable view is clicked when a touch ends on it.
        /// </summary>
        public virtual bool OnTouchEvent(MotionEvent e)
        {
            if (!Clickable || !Enabled)
            {
                return false;
            }

            // Any Up clicks here, wherever it lands and with no Down before it, and Pressed is
            // never set; Android clicks only a touch that went down and up inside the view.
            if (e.Action == MotionEventActions.Up)
            {
                PerformClick();
            }

            return true;
        }

        public void Measure(int widthMeasureSpec, int heightMeasureSpec)
        {
            // OnMeasure runs on each call and nothing checks that it set a size; Android skips
            // unchanged specs unless a layout was requested, and throws when no size was set.
            OnMeasure(widthMeasureSpec, heightMeasureSpec);
        }

        protected virtual void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            // The background's minimum size is not counted; Android uses the larger of
            // MinimumWidth and the background's minimum width, and likewise for height.
            SetMeasuredDimension(GetDefaultSize(MinimumWidth, widthMeasureSpec), GetDefaultSize(MinimumHeight, heightMeasureSpec));
        }

        protected void SetMeasuredDimension(int measuredWidth, int measuredHeight)
        {
            MeasuredWidthAndState = measuredWidth;
            MeasuredHeightAndState = measuredHeight;
        }

        public static int GetDefaultSize(int size, int measureSpec)
        {
            switch (MeasureSpec.GetMode(measureSpec))
            {
                case MeasureSpecMode.AtMost:
                case MeasureSpecMode.Exactly:
                    return MeasureSpec.GetSize(measureSpec);
                default:
                    return size;
            }
        }

        public static int ResolveSize(int size, int measureSpec)
        {
            var specSize = MeasureSpec.GetSize(measureSpec);
            switch (MeasureSpec.GetMode(measureSpec))
            {
                case MeasureSpecMode.AtMost:
                    return Math.Min(size, specSize);
                case MeasureSpecMode.Exactly:
                    return specSize;
                default:
                    return size;
            }
        }

        public virtual void Layout(int l, int t, int r, int b)
        {
            var changed = l != Left || t != Top || r != Right || b != Bottom;
            var oldBounds = (Left, Top, Right, Bottom);
            var oldWidth = Width;
            var oldHeight = Height;
            Left = l;
            Top = t;
            Right = r;
            Bottom = b;
            // A move that keeps the size also calls OnSizeChanged here; Android calls it only when
            // width or height changes.
            if (changed)
            {
                OnSizeChanged(Width, Height, oldWidth, oldHeight);
            }

            // OnLayout and LayoutChange run on every call here; Android runs them only when the
            // bounds changed or a layout was requested.
            OnLayout(changed, l, t, r, b);
            IsLayoutRequested = false;
            LayoutChange?.Invoke(this, new LayoutChangeEventArgs(this, l, t, r, b, oldBounds.Left, oldBounds.Top, oldBounds.Right, oldBounds.Bottom));
            if (Parent == null)
            {
                _treeObserver?.DispatchOnGlobalLayout();
            }
        }

        protected virtual void OnLayout(bool changed, int left, int top, int right, int bottom)
        {
        }

        protected virtual void OnSizeChanged(int w, int h, int oldw, int oldh)
        {
        }

        public virtual void BringToFront() => (Parent as ViewGroup)?.BringChildToFront(this);

        public virtual void RequestLayout()
        {
            IsLayoutRequested = true;
            (Parent as View)?.RequestLayout();
        }

        /// <summary>
        /// Empty in this stub, so nothing is redrawn; Android schedules a new draw of the view.
        /// </summary>
        public virtual void Invalidate()
        {
        }

        public void PostInvalidate() => Post(Invalidate);

        public virtual void Draw(Canvas canvas)
        {
            if (Visibility != ViewStates.Visible)
            {
                return;
            }

            // The background is drawn with whatever bounds it has; Android first sets them to the
            // view's size and shifts for the scroll.
            Background?.Draw(canvas);
            OnDraw(canvas);
            DispatchDraw(canvas);
        }

        protected virtual void OnDraw(Canvas canvas)
        {
        }

        protected virtual void DispatchDraw(Canvas canvas)
        {
        }

        protected virtual void OnFinishInflate()
        {
        }

        protected virtual void OnAttachedToWindow()
        {
        }

        protected virtual void OnDetachedFromWindow()
        {
        }

        protected virtual void OnVisibilityChanged(View changedView, ViewStates visibility)
        {
        }

        /// <summary>
        /// The listeners a view gathered on its own tree observer before it joined a window go to
        /// the window's observer.
        /// </summary>
        internal virtual void DispatchAttachedToWindow()
        {
            if (_treeObserver != null && Parent is View parent)
            {
                parent.ViewTreeObserver.Merge(_treeObserver);
                _treeObserver = null;
            }

            IsAttachedToWindow = true;
            OnAttachedToWindow();
        }

        internal virtual void DispatchDetachedFromWindow()
        {
            IsAttachedToWindow = false;
            OnDetachedFromWindow();
        }

        public bool RequestFocus()
        {
            if (!Focusable || !Enabled)
            {
                return false;
            }

            // Only this view is marked, and a view focused before keeps IsFocused; on Android, one
            // view of the window holds focus, and FocusableInTouchMode counts in touch mode.
            IsFocused = true;
            return true;
        }

        public void ClearFocus() => IsFocused = false;

        /// <summary>
        /// Work for the main thread, in order.
        /// </summary>
        public bool Post(Action action) => new Handler(Looper.MainLooper).Post(action);

        /// <summary>
        /// Like Post, this queues the work at once even while the view is detached; Android holds
        /// such work until the view attaches.
        /// </summary>
        public bool PostDelayed(Action action, long delayMillis) => new Handler(Looper.MainLooper).PostDelayed(action, delayMillis);

        /// <summary>
        /// Called with NoId, this matches a view that has no id; Android returns null for NoId.
        /// </summary>
        public virtual View FindViewById(int id) => id == Id ? this : null;

        public T FindViewById<T>(int id) where T : View => FindViewById(id) as T;

        public View FindViewWithTag(Java.Lang.Object tag) => FindViewTraversal(v => Equals(v.Tag, tag));

        internal virtual View FindViewTraversal(Predicate<View> match) => match(this) ? this : null;

        public class LongClickEventArgs : EventArgs
        {
            public LongClickEventArgs(bool handled)
            {
                Handled = handled;
            }

            public bool Handled { get; set; }
        }

        public class LayoutChangeEventArgs : EventArgs
        {
            public LayoutChangeEventArgs(View v, int left, int top, int right, int bottom, int oldLeft, int oldTop, int oldRight, int oldBottom)
            {
                V = v;
                Left = left;
                Top = top;
                Right = right;
                Bottom = bottom;
                OldLeft = oldLeft;
                OldTop = oldTop;
                OldRight = oldRight;
                OldBottom = oldBottom;
            }

            public View V { get; }

            public int Left { get; }

            public int Top { get; }

            public int Right { get; }

            public int Bottom { get; }

            public int OldLeft { get; }

            public int OldTop { get; }

            public int OldRight { get; }

            public int OldBottom { get; }
        }

        public class TouchEventArgs : EventArgs
        {
            public TouchEventArgs(bool handled, MotionEvent e)
            {
                Handled = handled;
                Event = e;
            }

            public bool Handled { get; set; }

            public MotionEvent Event { get; }
        }

        /// <summary>
        /// A measure spec packs a mode into the two high bits and a size into the rest.
        /// </summary>
        public static class MeasureSpec
        {
            private const int ModeMask = unchecked((int)0xC0000000);

            public static MeasureSpecMode GetMode(int measureSpec) => (MeasureSpecMode)(measureSpec & ModeMask);

            public static int GetSize(int measureSpec) => measureSpec & ~ModeMask;

            public static int MakeMeasureSpec(int size, MeasureSpecMode mode) => (size & ~ModeMask) | ((int)mode & ModeMask);
        }

        public event EventHandler<KeyEventArgs> KeyPress;

        public ViewTreeObserver ViewTreeObserver => Parent is View parent ? parent.ViewTreeObserver : _treeObserver ??= new ViewTreeObserver();

        public StatusBarVisibility SystemUiVisibility { get; set; }

        public bool DuplicateParentStateEnabled { get; set; }

        public TextAlignment TextAlignment { get; set; } = TextAlignment.Gravity;

        public bool ClipToOutline { get; set; }

        public bool KeepScreenOn { get; set; }

        public bool VerticalScrollBarEnabled { get; set; }

        public bool VerticalFadingEdgeEnabled { get; set; }

        /// <summary>
        /// The colour the view is drawn on, which its fading edges fade to; 0 when not one colour.
        /// </summary>
        public virtual int SolidColor => 0;

        public bool ScrollbarFadingEnabled { get; set; } = true;

        public LayerType LayerType { get; private set; }

        public bool WillNotDraw { get; private set; }

        public void SetLayerType(LayerType layerType, Paint paint) => LayerType = layerType;

        public void SetWillNotDraw(bool willNotDraw) => WillNotDraw = willNotDraw;

        public float GetX() => X;

        public float GetY() => Y;

        public void SetX(float x) => X = x;

        public void SetY(float y) => Y = y;

        /// <summary>
        /// The host's window fills the screen from its top left corner, so a view is at the same
        /// place in the window and on the screen: the sum of its and its parents' positions.
        /// </summary>
        public void GetLocationInWindow(int[] outLocation)
        {
            // The parents' ScrollX and ScrollY and any scale or rotation are not counted; Android
            // subtracts each parent's scroll and applies each view's transform.
            float x = 0, y = 0;
            for (var view = this; view != null; view = view.Parent as View)
            {
                x += view.X;
                y += view.Y;
            }

            outLocation[0] = (int)x;
            outLocation[1] = (int)y;
        }

        public void GetLocationOnScreen(int[] outLocation) => GetLocationInWindow(outLocation);

        /// <summary>
        /// The host has no vibrator: the feedback is done when the view allows it.
        /// </summary>
        public bool PerformHapticFeedback(FeedbackConstants feedbackConstant, FeedbackFlags flags) => Enabled;

        /// <summary>
        /// Runs the KeyPress handlers, and tells whether one took the key.
        /// </summary>
        public bool DispatchKeyEvent(KeyEvent e)
        {
            var handlers = KeyPress;
            if (handlers == null)
            {
                return false;
            }

            var args = new KeyEventArgs(true, e.KeyCode, e);
            handlers(this, args);
            return args.Handled;
        }

        /// <summary>
        /// Never called in this stub; Android calls it when states such as pressed, selected,
        /// enabled or focused change.
        /// </summary>
        protected virtual void DrawableStateChanged()
        {
        }

        /// <summary>
        /// A plain view has no state of its own to keep.
        /// </summary>
        protected virtual IParcelable OnSaveInstanceState() => null;

        protected virtual void OnRestoreInstanceState(IParcelable state)
        {
        }

        public class KeyEventArgs : EventArgs
        {
            public KeyEventArgs(bool handled, Keycode keyCode, KeyEvent e)
            {
                Handled = handled;
                KeyCode = keyCode;
                Event = e;
            }

            public bool Handled { get; set; }

            public Keycode KeyCode { get; }

            public KeyEvent Event { get; }
        }

        public int ScrollX { get; private set; }

        public int ScrollY { get; private set; }

        public void ScrollTo(int x, int y)
        {
            if (x != ScrollX || y != ScrollY)
            {
                ScrollX = x;
                ScrollY = y;
                Invalidate();
            }
        }

        public void ScrollBy(int x, int y) => ScrollTo(ScrollX + x, ScrollY + y);
    }
}
