// Stand-in for Mono.Android (not served): Android.Graphics.Drawables.Shapes.RoundRectShape, a rectangle with round corners.
namespace Android.Graphics.Drawables.Shapes
{
    public class RoundRectShape : RectShape
    {
        public RoundRectShape(float[] outerRadii, RectF inset, float[] innerRadii)
        {
            OuterRadii = outerRadii;
            Inset = inset;
            InnerRadii = innerRadii;
        }

        public float[] OuterRadii { get; }

        public RectF Inset { get; }

        public float[] InnerRadii { get; }

        /// <summary>
        /// Inset and InnerRadii are not drawn; Android cuts that inner rounded hole.
        /// </summary>
        public override void Draw(Canvas canvas, Paint paint)
        {
            var path = new Path();
            path.AddRoundRect(new RectF(0, 0, Width, Height), OuterRadii ?? new float[8], Path.Direction.Cw);
            canvas.DrawPath(path, paint);
        }
    }
}
