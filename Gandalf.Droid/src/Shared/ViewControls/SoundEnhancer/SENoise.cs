using System;
using System.Collections.Generic;
using Gandalf.Views.SoundEnhancer;
#if __ANDROID__
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;

namespace Gandalf.Droid.Shared.ViewControls.SoundEnhancer
{
    public class SENoise : SEAnimation<NoiseModel>
    {
        private List<SENoiseDot> dots;

        internal override string ModelJsonResourceName => "Resources.noise.json";

        public SENoise(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public SENoise(Context context) : base(context)
        {
        }

        public SENoise(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public SENoise(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        public SENoise(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
        }

        internal override void DrawAnimation(Canvas canvas)
        {
            CreateDotsIfNeeded();

            var value = Model.Value;
            var automatic = Model.HasAutomatic && Model.Value > 1 - 1f / (2f * (Model.ValueCount - 1f));

            foreach (var h in dots)
            {
                h.Time = Time;
                h.Draw(canvas, false, automatic);
            }

            foreach (var h in dots)
            {
                h.Draw(canvas, true, automatic);
            }

            Model.Value = value;
        }

        private void CreateDotsIfNeeded()
        {
            if (dots == null)
            {
                dots = new List<SENoiseDot>();

                JSRandom.ResetRandom();

                float w = Width;
                float h = Height;

                var scale = w / 340f;
                Model.DotModel.Factor = scale;

                for (var x = 0; x < h / (scale * Model.SpacingVertical); x++)
                {
                    for (var y = 0; y < w / (scale * Model.SpacingHorizontal); y++)
                    {
                        var xa = y * Model.SpacingHorizontal + JSRandom.NextRandom() * Model.RandomHorizontal -
                            Model.RandomHorizontal / 2;
                        var ya = x * Model.SpacingVertical + JSRandom.NextRandom() * Model.RandomVertical -
                            Model.RandomVertical / 2;

                        var xC = xa * scale;
                        var yC = ya * scale;

                        var ri = Model.DotModel.Factor * (Model.DotModel.Radius +
                            Model.DotModel.RadiusRandom * JSRandom.NextRandom());

                        var d = new SENoiseDot(Model.DotModel, xC, yC, (long)(Model.DotModel.Time *
                            JSRandom.NextRandom()), 1.2f * JSRandom.NextRandom(), ri);

                        dots.Add(d);
                    }
                }
            }
        }
    }
}
#endif
