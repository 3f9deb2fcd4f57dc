// Stand-in for Mono.Android (not served): Android.Graphics path effects: how a paint draws along a path.
namespace Android.Graphics
{
    public class PathEffect : Java.Lang.Object
    {
    }

    public class DashPathEffect : PathEffect
    {
        public DashPathEffect(float[] intervals, float phase)
        {
            Intervals = intervals;
            Phase = phase;
        }

        public float[] Intervals { get; }

        public float Phase { get; }
    }

    public class CornerPathEffect : PathEffect
    {
        public CornerPathEffect(float radius)
        {
            Radius = radius;
        }

        public float Radius { get; }
    }
}
