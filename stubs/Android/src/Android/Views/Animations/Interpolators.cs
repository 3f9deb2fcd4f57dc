// Stand-in for Mono.Android (not served): Android.Views.Animations interpolators, the usual paces.
using System;

namespace Android.Views.Animations
{
    public class LinearInterpolator : Java.Lang.Object, IInterpolator
    {
        public float GetInterpolation(float input) => input;
    }

    public class AccelerateInterpolator : Java.Lang.Object, IInterpolator
    {
        private readonly float _factor;

        public AccelerateInterpolator() : this(1f)
        {
        }

        public AccelerateInterpolator(float factor)
        {
            _factor = factor;
        }

        public float GetInterpolation(float input) => _factor == 1f ? input * input : (float)Math.Pow(input, 2 * _factor);
    }

    public class DecelerateInterpolator : Java.Lang.Object, IInterpolator
    {
        private readonly float _factor;

        public DecelerateInterpolator() : this(1f)
        {
        }

        public DecelerateInterpolator(float factor)
        {
            _factor = factor;
        }

        public float GetInterpolation(float input) =>
            _factor == 1f ? 1f - (1f - input) * (1f - input) : (float)(1.0 - Math.Pow(1f - input, 2 * _factor));
    }

    public class AccelerateDecelerateInterpolator : Java.Lang.Object, IInterpolator
    {
        public float GetInterpolation(float input) => (float)(Math.Cos((input + 1) * Math.PI) / 2.0) + 0.5f;
    }

    public class OvershootInterpolator : Java.Lang.Object, IInterpolator
    {
        private readonly float _tension;

        public OvershootInterpolator() : this(2f)
        {
        }

        public OvershootInterpolator(float tension)
        {
            _tension = tension;
        }

        public float GetInterpolation(float input)
        {
            var t = input - 1f;
            return t * t * ((_tension + 1) * t + _tension) + 1f;
        }
    }

    public class CycleInterpolator : Java.Lang.Object, IInterpolator
    {
        private readonly float _cycles;

        public CycleInterpolator(float cycles)
        {
            _cycles = cycles;
        }

        public float GetInterpolation(float input) => (float)Math.Sin(2 * _cycles * Math.PI * input);
    }
}
