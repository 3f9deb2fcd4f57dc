// Stand-in for Mono.Android (not served): Android.Graphics.Drawables.Drawable, something that can be drawn in bounds.
using Android.Graphics;

namespace Android.Graphics.Drawables
{
    /// <summary>
    /// Keeps its bounds, alpha, colour filter and state; drawing is the subclass's.
    /// </summary>
    public abstract class Drawable : Java.Lang.Object
    {
        private Rect _bounds = new Rect();

        protected Drawable()
        {
        }

        protected Drawable(System.IntPtr javaReference, Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public Rect Bounds
        {
            get => _bounds;
            set => SetBounds(value.Left, value.Top, value.Right, value.Bottom);
        }

        public virtual int Alpha { get; set; } = 255;

        public virtual ColorFilter ColorFilter { get; private set; }

        public virtual int IntrinsicWidth => -1;

        public virtual int IntrinsicHeight => -1;

        public abstract int Opacity { get; }

        public virtual void SetBounds(int left, int top, int right, int bottom)
        {
            var old = new Rect(_bounds);
            _bounds = new Rect(left, top, right, bottom);
            if (old.Left != left || old.Top != top || old.Right != right || old.Bottom != bottom)
            {
                OnBoundsChange(_bounds);
            }
        }

        public virtual void SetAlpha(int alpha) => Alpha = alpha;

        public virtual void SetColorFilter(ColorFilter colorFilter) => ColorFilter = colorFilter;

        public void SetColorFilter(Color color, PorterDuff.Mode mode) => SetColorFilter(new PorterDuffColorFilter(color, mode));

        public abstract void Draw(Canvas canvas);

        protected virtual void OnBoundsChange(Rect bounds)
        {
        }

        /// <summary>
        /// Empty here, unlike Android, which passes this drawable to the callback's
        /// InvalidateDrawable.
        /// </summary>
        public virtual void InvalidateSelf()
        {
        }

        public virtual Drawable Mutate() => this;

        public ICallback Callback { get; set; }

        public interface ICallback
        {
            void InvalidateDrawable(Drawable who);
        }

        public Content.Res.ColorStateList TintList { get; private set; }

        public virtual void SetTintList(Content.Res.ColorStateList tint) => TintList = tint;

        public PorterDuff.Mode TintMode { get; set; } = PorterDuff.Mode.SrcIn;

        public int[] State { get; private set; } = new int[0];

        public int Level { get; private set; }

        /// <summary>
        /// Tells whether the new state changed the drawable.
        /// </summary>
        public bool SetState(int[] stateSet)
        {
            // Android skips OnStateChange and gives false when the new set equals the current one;
            // here it always runs.
            State = stateSet;
            return OnStateChange(stateSet);
        }

        public bool SetLevel(int level)
        {
            if (Level == level)
            {
                return false;
            }

            Level = level;
            return OnLevelChange(level);
        }

        protected virtual bool OnStateChange(int[] state) => false;

        protected virtual bool OnLevelChange(int level) => false;
    }
}
