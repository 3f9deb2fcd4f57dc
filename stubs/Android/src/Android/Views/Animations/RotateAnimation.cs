// Stand-in for Mono.Android (not served): Android.Views.Animations.RotateAnimation, a view turning.
namespace Android.Views.Animations
{
    public class RotateAnimation : Animation
    {
        /// <summary>
        /// The pivot arguments are dropped here; Android turns the view about that pivot.
        /// </summary>
        public RotateAnimation(float fromDegrees, float toDegrees, Dimension pivotXType, float pivotXValue, Dimension pivotYType, float pivotYValue)
        {
            FromDegrees = fromDegrees;
            ToDegrees = toDegrees;
        }

        public float FromDegrees { get; }

        public float ToDegrees { get; }
    }
}
