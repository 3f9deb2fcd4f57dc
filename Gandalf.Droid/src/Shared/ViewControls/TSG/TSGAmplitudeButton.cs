/*
 * Draws the content of a TSG button, either a named drawable icon or one sine period whose height
 * follows Amplitude. Both values arrive through MvvmCross bindings to a
 * TSGAmplitudeButtonViewModel, set up in SetupBindings. Each setter invalidates the view so OnDraw
 * repaints, and OnDraw picks the color from the Enabled and Selected state.
 */
using Android.Content;
using Android.Graphics;
using Android.Util;
using Gandalf.Droid.Extensions;
using Gandalf.ViewModels.FineTuning;
using MvvmCross.Binding.BindingContext;
using System;

namespace Gandalf.Droid.Shared.ViewControls.TSG
{
    public class TSGAmplitudeButton : TSGButton
    {
        private float amplitude;
        private Paint paint;

        public float Amplitude
        {
            get { return amplitude; }
            set
            {
                // Redraws only when the value really changes, so repeated binding updates with the
                // same amplitude cost no repaint.
                if (System.Math.Abs(amplitude - value) > Single.Epsilon)
                {
                    amplitude = value;
                    Invalidate();
                }
            }
        }

        private string amplitudeIconName;
        public string AmplitudeIconName
        {
            get { return amplitudeIconName; }
            set
            {
                amplitudeIconName = value;
                Invalidate();
            }
        }

        public TSGAmplitudeButton(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }
        public TSGAmplitudeButton(Context context) : base(context) { }
        public TSGAmplitudeButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public TSGAmplitudeButton(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        public TSGAmplitudeButton(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes) { }

        protected override void SetupBindings()
        {
            base.SetupBindings();

            var set = this.CreateBindingSet<TSGAmplitudeButton, TSGAmplitudeButtonViewModel>();

            set.Bind().For(mn => mn.Amplitude).To(vm => vm.Amplitude);
            set.Bind().For(mn => mn.AmplitudeIconName).To(vm => vm.AmplitudeIconName);

            set.Apply();

            // The stroke paint is created here rather than in a constructor, and DrawSin relies on
            // it existing; the stroke is 2 units turned into pixels by GetPxValue.
            paint = new Paint();
            paint.SetStyle(Paint.Style.Stroke);
            paint.StrokeWidth = Context.GetPxValue(2);
            paint.AntiAlias = true;
        }

        protected override void OnDraw(Canvas canvas)
        {
            base.OnDraw(canvas);

            // Disabled wins over selected: a disabled button uses DisabledColor whatever its
            // selection, and an enabled one uses ElementContrast when selected and NormalColor
            // otherwise.
            var pathColor = Enabled ? (Selected ? SharedThemeManager.DarkTheme.ElementContrast.ToDroidColor() : NormalColor) : DisabledColor;

            // Any non-null icon name takes priority over the sine curve, so Amplitude has no
            // visible effect while an icon is set.
            if (AmplitudeIconName != null)
            {
                DrawIcon(canvas, pathColor);
            }
            else
            {
                DrawSin(canvas, pathColor);
            }
        }

        private void DrawIcon(Canvas canvas, Color pathColor)
        {
            var color = pathColor;
            // Disabled icons are drawn at alpha 100 of 255, about 40 percent, enabled ones fully
            // opaque.
            color.A = (byte)(Enabled ? 255 : 100);

            var drawable = Context.GetDrawableByResourceName(AmplitudeIconName);
            drawable.SetColorFilter(color, PorterDuff.Mode.SrcAtop);

            // The icon is stretched to the full canvas, not the 80 percent box used for the curve.
            drawable.SetBounds(0, 0, canvas.Width, canvas.Height);

            drawable.Draw(canvas);
        }

        private void DrawSin(Canvas canvas, Color pathColor)
        {
            paint.Color = pathColor;
            paint.Alpha = Enabled ? 255 : 100;

            // The curve fills an 80 percent box centered by the translate below. Save and Restore
            // keep that shift from leaking into later drawing.
            var sw = Width * 0.8f;
            var sh = Height * 0.8f;

            canvas.Save();
            canvas.Translate((Width - sw) / 2f, (Height - sh) / 2f);

            float startX = 0;
            float startY = 0;

            var steps = 30.0f;
            // Thirty samples over one period give 29 line segments, the last point at 29/30 of the
            // width. With Amplitude 1 and sh 100 the peak offset is 100*0.9*1/2 = 45, so the curve
            // spans 5 to 95 around a middle line at 50. Screen y grows downward, so the first half
            // of the period dips below the middle.
            for (float i = 0; i < steps; i++)
            {
                var y = (float)(sh * 0.9f * Amplitude * Math.Sin(2.0 * Math.PI * i / steps) / 2.0);
                var x = i * sw / steps;

                // The first sample only sets the start point, because no previous point exists to
                // join it to.
                if (i > 0)
                    canvas.DrawLine(startX, startY, x, sh / 2 + y, paint);

                startX = x;
                startY = sh / 2 + y;
            }

            canvas.Restore();
        }
    }
}
