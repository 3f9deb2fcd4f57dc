// Stand-in for Mono.Android (not served): Android.Views.Animations.AlphaAnimation, a view fading.
namespace Android.Views.Animations
{
    public class AlphaAnimation : Animation
    {
        public AlphaAnimation(float fromAlpha, float toAlpha)
        {
            FromAlpha = fromAlpha;
            ToAlpha = toAlpha;
        }

        public float FromAlpha { get; }

        public float ToAlpha { get; }
    }
}
