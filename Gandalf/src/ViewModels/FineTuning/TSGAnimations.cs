using System;

namespace Gandalf.ViewModels.FineTuning {
    //TSG ANIMATION
    // DESIGNER NOTES
    // This slider has rich characteristics that put a priority on smoothness and animation:
    // 1. During automatic pitch transition, potential user touches on the slider are ignored.
    //  2. Updates are not made during Program transitions.
    //    3. Noise value fade-ins and fade-outs.
    //    4. Volume cannot be adjusted when set to a natural sound value
    public abstract class TSGNatureAnimation
    {
        /// <summary>
        /// Shared by all animations, so every wave uses one common clock measured from when the
        /// type is first used.
        /// </summary>
        private static readonly DateTime StartDate = DateTime.Now;

        protected float Volume { get; set; }

        protected float Time { get; set; }

        public virtual void PrepareAnimation(float volume = 1.0f)
        {
            Volume = volume;
            // Time is in seconds, despite the timeMS parameter names in the effects below.
            Time = (float)(DateTime.Now.Subtract(StartDate).TotalMilliseconds / 1000);
        }

        public abstract float AnimatedValue(float x);

        /// <summary>
        /// Returns an envelope factor: 1 on an unpinned side, and linear toward 0 at a pinned edge.
        /// For example, position 0.25 with pinLeft gives 0.5, and position 0.75 with pinRight gives
        /// 0.5.
        /// </summary>
        protected float Pin(float position, bool pinLeft, bool pinRight)
        {
            var positionDouble = 2 * position;
            if (positionDouble < 1)
            {
                // left
                if (!pinLeft)
                {
                    positionDouble = 1;
                }
            }
            else
            if (positionDouble > 1)
            {
                // right
                if (pinRight)
                {
                    positionDouble = 2 - positionDouble;
                }
                else
                {
                    positionDouble = 1;
                }
            }
            return positionDouble;
        }

        protected float SinEffect(float timeMS, float position, float amplitude, float waveWidth, float waveSpeed, bool pinLeft, bool pinRight)
        {
            // For example, waveWidth 0.5 gives one full sine period every 1.0 of position; a
            // negative waveSpeed reverses the direction of travel.
            return Pin(position, pinLeft, pinRight) * amplitude * (float)Math.Sin(position * Math.PI / waveWidth - waveSpeed * timeMS * Math.PI * 2);
        }

        /// <summary>
        /// Builds a wave from half-ellipse arcs of width 2*waveWidth, alternating sign every
        /// 2*waveWidth along the position.
        /// </summary>
        protected float CircEffect(float timeMS, float position, float amplitude, float waveWidth, float waveSpeed, bool pinLeft, bool pinRight)
        {
            var movingPosition = waveSpeed * timeMS;
            var posInitial = position - movingPosition;


            //determine which pos-neg wave we are on : half width times two
            var waveWidth2 = waveWidth * 2;
            var period = waveWidth2 * 2;
            var amplitudeSquared = amplitude * amplitude;
            var waveWidthSquared = waveWidth * waveWidth;

            // The C# remainder keeps the dividend's sign, so Math.Abs is needed for negative
            // positions; at exactly 2*waveWidth the sign is 0.
            var isNeg = (float)Math.Sign(Math.Abs(posInitial % period) - waveWidth2);
            // Ellipse height is amplitude*sqrt(1-(d/waveWidth)^2), where d is the distance from
            // the arc centre.
            var effect = (float)Math.Sqrt(amplitudeSquared - Math.Pow(Math.Abs(posInitial % waveWidth2) - waveWidth, 2) * amplitudeSquared / waveWidthSquared);
            return Pin(position, pinLeft, pinRight) * isNeg * effect;
        }
    }

    //This is meant to be a good morning kind of frequency which oscilates between two sine waves
    class OceanAnimation : TSGNatureAnimation
    {
        public override float AnimatedValue(float x)
        { //The way this animation is set up now, we see the slider usually. The relative position value remains at the top for most of the time.
            return SinEffect(Time, x, 0.168f, 0.31f, 0.4f, true, true) + SinEffect(Time, x, 0.024f, 0.138f, -0.04f, true, true);
        }
    }

    //This is probably a weird sound to use for hearing impaired. Too ADD-y
    class BreakingWavesAnimation : TSGNatureAnimation
    {
        private float wh;

        public override void PrepareAnimation(float volume = 1f)
        {
            base.PrepareAnimation(volume);
            // 13-second cycle: wh rises to 54 over the first 10% (540*0.1), then falls linearly
            // back to 0.
            var calc = (Time % 13) / 13;
            if (calc < 0.1)
            {
                wh = 540 * calc;
            }
            else
            {
                wh = 54 * (1 - ((calc - 0.1f) / 0.9f));
            }
        }

        public override float AnimatedValue(float x)
        {
            return -0.05f + (x * 0.1f) + SinEffect(Time, x, 0.172f, 0.244f, 0.3f, false, true) + CircEffect(Time, x, wh / 250, 0.091f, -0.5f, true, true);
        }
    }

    class BeachSurfAnimation : TSGNatureAnimation
    {
        public override float AnimatedValue(float x)
        {
            return SinEffect(Time, x, 0.472f, 0.736f, 0.3f, true, false);
        }
    }

    class ShorelineAnimation : TSGNatureAnimation
    {
        private float rotation, waveWidth, waveHeight;
        public override void PrepareAnimation(float volume = 1f)
        {
            base.PrepareAnimation(volume);
            // 5-second triangle: lCalc goes 0 to 1 to 0, so waveHeight sweeps 5 to 76 and back.
            var calc = (Time % 5) / 5;
            var lCalc = calc < 0.5f ? calc / 0.5f : 1 - (2 * calc - 1);
            rotation = 0.1f * lCalc;
            waveWidth = 265 + 30 * lCalc;
            waveHeight = 5 + 71 * lCalc;
        }

        public override float AnimatedValue(float x)
        {
            return -rotation + x * 2 * rotation + SinEffect(Time, x, waveHeight / 250, waveWidth / 500, 0.4f, false, true);
        }
    }

    class WaterCreekAnimation : TSGNatureAnimation
    {
        public override float AnimatedValue(float x)
        {
            return -.3f + x + SinEffect(Time, x, 0.064f, 0.18f, 1.3f, true, false) + SinEffect(Time, x, 0.024f, 0.138f, -0.2f, true, true);
        }
    }
    class CalmingWavesAnimation : TSGNatureAnimation
    {
        private float waveHeight;

        public override void PrepareAnimation(float volume = 1f)
        {
            base.PrepareAnimation(volume);
            // 17-second cycle split into five 20% phases: hold at 11, up to 34, down to 11, up to
            // 43, down to 11.
            var calc = (Time % 17) / 17;
            if (calc < 0.2)
            {
                calc = calc / 0.2f;
                waveHeight = 11;
            }
            else if (calc < 0.4)
            {
                calc -= 0.2f;
                calc = calc / 0.2f;
                waveHeight = 11 + calc * (34 - 11);
            }
            else if (calc < 0.6)
            {
                calc -= 0.4f;
                calc = calc / 0.2f;
                waveHeight = 34 - calc * (34 - 11);
            }
            else if (calc < 0.8)
            {
                calc -= 0.6f;
                calc = calc / 0.2f;
                waveHeight = 11 + calc * (43 - 11);
            }
            else
            {
                calc -= 0.8f;
                calc = calc / 0.2f;
                waveHeight = 43 - calc * (43 - 11);
            }
        }

        public override float AnimatedValue(float x)
        {
            // waveHeight/250 keeps the peak amplitude between 0.044 and 0.172.
            return SinEffect(Time, x, waveHeight / 250, 0.5f, 0.4f, false, false);
        }
    }
}
