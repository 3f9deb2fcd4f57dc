// Stand-in for Mono.Android (not served): Android.Graphics.RectF, a rectangle in fractional pixels.
namespace Android.Graphics
{
    public class RectF : Java.Lang.Object
    {
        public RectF()
        {
        }

        public RectF(float left, float top, float right, float bottom)
        {
            Set(left, top, right, bottom);
        }

        public RectF(Rect r) : this(r.Left, r.Top, r.Right, r.Bottom)
        {
        }

        public RectF(RectF r) : this(r.Left, r.Top, r.Right, r.Bottom)
        {
        }

        public float Left { get; set; }

        public float Top { get; set; }

        public float Right { get; set; }

        public float Bottom { get; set; }

        public float Width() => Right - Left;

        public float Height() => Bottom - Top;

        public float CenterX() => (Left + Right) / 2f;

        public float CenterY() => (Top + Bottom) / 2f;

        public bool IsEmpty => Left >= Right || Top >= Bottom;

        public void Set(float left, float top, float right, float bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public void Offset(float dx, float dy) => Set(Left + dx, Top + dy, Right + dx, Bottom + dy);

        public void Inset(float dx, float dy) => Set(Left + dx, Top + dy, Right - dx, Bottom - dy);

        public bool Contains(float x, float y) => Left < Right && Top < Bottom && x >= Left && x < Right && y >= Top && y < Bottom;

        /// <summary>
        /// Floats print in .NET form, so 1 shows as 1 where Android shows 1.0, and the current
        /// culture may change the decimal mark.
        /// </summary>
        public override string ToString() => $"RectF({Left}, {Top}, {Right}, {Bottom})";
    }
}
