// Stand-in for Mono.Android (not served): Android.Graphics.Path, a outline to draw or clip with.
namespace Android.Graphics
{
    /// <summary>
    /// Keeps whether anything was added to it; the outline itself is not drawn by the host.
    /// </summary>
    public class Path : Java.Lang.Object
    {
        public Path()
        {
        }

        /// <summary>
        /// Only the emptiness is copied here, while Android copies the whole outline.
        /// </summary>
        public Path(Path src)
        {
            IsEmpty = src.IsEmpty;
        }

        public bool IsEmpty { get; private set; } = true;

        public void Reset() => IsEmpty = true;

        public void Rewind() => IsEmpty = true;

        public void MoveTo(float x, float y) => IsEmpty = false;

        public void LineTo(float x, float y) => IsEmpty = false;

        public void QuadTo(float x1, float y1, float x2, float y2) => IsEmpty = false;

        public void CubicTo(float x1, float y1, float x2, float y2, float x3, float y3) => IsEmpty = false;

        public void ArcTo(RectF oval, float startAngle, float sweepAngle) => IsEmpty = false;

        public void ArcTo(float left, float top, float right, float bottom, float startAngle, float sweepAngle, bool forceMoveTo) => IsEmpty = false;

        public void AddRect(RectF rect, Direction dir) => IsEmpty = false;

        public void AddRect(float left, float top, float right, float bottom, Direction dir) => IsEmpty = false;

        public void AddRoundRect(RectF rect, float rx, float ry, Direction dir) => IsEmpty = false;

        public void AddRoundRect(float left, float top, float right, float bottom, float rx, float ry, Direction dir) => IsEmpty = false;

        public void AddRoundRect(RectF rect, float[] radii, Direction dir) => IsEmpty = false;

        public void AddOval(float left, float top, float right, float bottom, Direction dir) => IsEmpty = false;

        public void AddPath(Path src) => IsEmpty &= src.IsEmpty;

        public void AddCircle(float x, float y, float radius, Direction dir) => IsEmpty = false;

        public void AddArc(RectF oval, float startAngle, float sweepAngle) => IsEmpty = false;

        /// <summary>
        /// This does nothing here, while Android ends the current contour with a line back to its
        /// start.
        /// </summary>
        public void Close()
        {
        }

        public sealed class Direction : Java.Lang.Object
        {
            public static readonly Direction Cw = new Direction();

            public static readonly Direction Ccw = new Direction();

            private Direction()
            {
            }
        }
    }
}
