/*
 * Draws an animated row of vertical bars, each with a blurred glow bitmap behind its body and a
 * blurred cap above its top. Bar heights blend between `currentHeights` and `destinationHeights`
 * by `animationValue`. An `ObjectAnimator` drives that value from 0 to 1 through the exported
 * setter, and at 1 the arrays swap, new targets are filled and a new animator starts, so the loop
 * keeps going. Targets are random unless `NatureAnimation` is set. `barHeightScale` scales every
 * bar and is moved to 1 or 0.2 by `Running` and `Enabled`. OnDraw builds the glow bitmaps lazily
 * with a RenderScript blur, and colour changes discard them.
 */
using System;
using Android.Content;
using Android.Views;
using Android.Animation;
using Android.Util;
using Android.Graphics;
using Android.Renderscripts;
using Android.Runtime;
using Java.Interop;
using Gandalf.Droid.Extensions;
using Gandalf.ViewModels.FineTuning;

namespace Gandalf.Droid.Shared.ViewControls.TSG
{
    public class TSGBarView : View
    {
        private Paint strokePaint;
        private Paint bitmapPaint;
        private float animationValue;
        private Bitmap blurred;
        private Bitmap blurredHat;
        private float[] currentHeights;
        private float[] destinationHeights;
        private ObjectAnimator current;
        private float[] lineSegments;

        private TSGNatureAnimation natureAnimation;

        private Bitmap output;
        private RenderScript rs;
        private ScriptIntrinsicBlur blur;

        /// <summary>
        /// With a nature animation, each step lasts 10 ms, so its shape is re-sampled almost every
        /// frame; random targets change every 1.5 s.
        /// </summary>
        private int AnimationDuration => natureAnimation != null ? 10 : 1500;
        private bool running = true;
        private readonly Random generator = new Random();
        private float barHeightScale = 1f;
        /// <summary>
        /// The glow bitmaps are stretched to 8 bar slots wide, centred on each bar.
        /// </summary>
        private int sizeMultiplier = 8;
		/// <summary>
		/// The blur radius must lie within the range `ScriptIntrinsicBlur` accepts, above 0 and up
		/// to 25.
		/// </summary>
		private int blurRadius = 15;

        public TSGBarView(System.IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
            Initialize();
        }

        public TSGBarView(Context context) :
            base(context)
        {
            Initialize();
        }

        public TSGBarView(Context context, IAttributeSet attrs) :
            base(context, attrs)
        {
            Initialize();
        }

        public TSGBarView(Context context, IAttributeSet attrs, int defStyleAttr) :
            base(context, attrs, defStyleAttr)
        {
            Initialize();
        }

        public TSGBarView(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) :
            base(context, attrs, defStyleAttr, defStyleRes)
        {
            Initialize();
        }

        private void Initialize()
        {
            strokePaint = new Paint();
            bitmapPaint = new Paint();
            bitmapPaint.FilterBitmap = true;

            // One RenderScript context and blur script are made per view, and every `Blur` call
            // reuses them.
            rs = RenderScript.Create(Context);
            blur = ScriptIntrinsicBlur.Create(rs, Element.U8_4(rs));
            blur.SetRadius(blurRadius);
        }

        /// <summary>
        /// Writes fractions of the view height into each slot. Random values fall in [0.3, 0.8);
        /// for example, `NextDouble` 0.5 gives 0.55. Nature values are 0.5 minus half the
        /// animation's value at the slot's position i/Length. A null array is skipped.
        /// </summary>
        private void Fill(float[] array)
        {
            if (array != null)
            {
                for (var i = 0; i < array.Length; i++)
                {
                    if (natureAnimation != null)
                    {
                        array[i] = 0.5f - 0.5f * natureAnimation.AnimatedValue((float)i / array.Length);
                    }
                    else
                    {
                        array[i] = 0.3f + 0.5f * (float)generator.NextDouble();
                    }
                }
            }
        }

        protected override void OnDraw(Canvas canvas)
        {
            base.OnDraw(canvas);
            if (Height <= 0 || Width <= 0)
            {
                return;
            }

            float density = Context.Resources.DisplayMetrics.Density;
            float lineWidth = density * 8;
            float gap = density * 2;
            float size = lineWidth + gap;
            // Splits the leftover width evenly on both sides. For example, density 2 gives size 20
            // px, and width 1085 gives 1085 % 20 = 5, so `startFrom` is 2.5 and lines =
            // ceil(54.25) = 55.
            float startFrom = Width % size / 2;

            int lines = (int)Math.Ceiling((double)Width / size);
            if (lines < 1)
            {
                lines = 1;
            }

            // Each bar needs 4 floats (x0, y0, x1, y1) for `DrawLines`.
            if (lineSegments == null || lineSegments.Length != lines * 4)
            {
                lineSegments = new float[lines * 4];
            }

            natureAnimation?.PrepareAnimation(1f);

            // Both arrays are reallocated and refilled only when the bar count changes, which
            // happens when the width changes.
            if (currentHeights == null || currentHeights.Length != lines)
            {
                Fill(currentHeights = new float[lines]);
                Fill(destinationHeights = new float[lines]);
            }

            int index = 0;
            float halfWidth = size / 2;
            float current = startFrom + halfWidth;

            /* because of integer conversions, looses less */
            for (var i = 0; i < lines; i++)
            {
                lineSegments[index++] = current;
                lineSegments[index++] = Height;

                lineSegments[index++] = current;
                // The top y is the height blended by `animationValue`, scaled, then measured up
                // from the bottom. For example, cur 0.4, dest 0.8, blend 0.5 and scale 1 give 0.6,
                // so y = 0.4 × Height.
                lineSegments[index++] = (1f - barHeightScale * (animationValue * destinationHeights[i] + (1 - animationValue) * currentHeights[i])) * Height;

                current += size;
            }

            // The bars are stroked only `gap` wide; the visible width comes from the glow bitmaps.
            strokePaint.StrokeWidth = gap;
            if (blurred == null)
            {
                InitBlurImages(lines);
            }

            var destRect = new Rect();

            for (var i = 0; i < lines; i++)
            {
                // The body glow spans from x − halfWidth×8 to that plus size×8, which is ±80 px
                // for size 20. It runs from the bar top to the bottom.
                destRect.Left = (int)(lineSegments[i * 4] - halfWidth * sizeMultiplier);
                destRect.Top = (int)lineSegments[i * 4 + 3];
                destRect.Right = (int)(lineSegments[i * 4] - halfWidth * sizeMultiplier + size * sizeMultiplier);
                destRect.Bottom = (int)lineSegments[i * 4 + 1];
                canvas.DrawBitmap(blurred, null, destRect, bitmapPaint);

                // The cap sits directly above the bar top, and its height is the cap bitmap's
                // height scaled by 8.
                destRect.Bottom = destRect.Top;
                destRect.Top = destRect.Top - blurredHat.Height * sizeMultiplier;
                canvas.DrawBitmap(blurredHat, null, destRect, bitmapPaint);
            }

            // The colour is set here because `InitBlurImages` leaves the paint in the alternate
            // colour.
            strokePaint.Color = (Enabled ? SharedThemeManager.DarkTheme.Brand : SharedThemeManager.DarkTheme.DividerSubtle).ToDroidColor();
            canvas.DrawLines(lineSegments, strokePaint);
        }

        [Export]
        public float getAnimationValue() {
            return animationValue;
        }

        [Export]
        public void setAnimationValue(float value) {
            // `ObjectAnimator` reaches this method under the property name "animationValue". At 1
            // the reached targets become the new start, new targets are drawn, and a fresh 0→1
            // animation begins.
            animationValue = value;
            if (animationValue >= 1)
            {
                float[] t = currentHeights;
                currentHeights = destinationHeights;
                destinationHeights = t;
                animationValue = 0;
                Fill(destinationHeights);
                // With a single value, the animator reads its start from `getAnimationValue`,
                // which is 0 at this point.
                current = ObjectAnimator.OfFloat(this, "animationValue", 1f);
                current.SetDuration(AnimationDuration).Start();
            }
            // `PostInvalidate` can be called from any thread, including an animator callback.
            PostInvalidate();
        }

        [Export]
        public float getBarHeightScale() {
            return barHeightScale;
        }

        [Export]
        public void setBarHeightScale(float scale) {
            // This is the exported target of the "barHeightScale" animators in `Running`.
            barHeightScale = scale;
            PostInvalidate();
        }

        public override bool Enabled
        {
            get { return base.Enabled; }
            set
            {
                // Returning on an unchanged state avoids a needless bitmap rebuild.
                if (base.Enabled == value)
                {
                    return;
                }

                base.Enabled = value;
                // Re-enabling restores full height while running. Disabling shrinks the bars to 20%.
                setBarHeightScale(value && running ? 1f : 0.2f);
                // The glow colour depends on `Enabled`, so the bitmaps are dropped and rebuilt on
                // the next draw.
                InvalidateBitmaps();
            }
        }

        public bool Running {
            set {
                // The first `Running` assignment starts the animation loop, whatever value is
                // assigned.
                if (current == null)
                {
                   current = ObjectAnimator.OfFloat(this, "animationValue", 1f);
                   current.SetDuration(AnimationDuration).Start();
                }
                if (running != value)
                {
                    running = value;
                    // The target follows running alone: TSGNoise sets Running before Enabled, and
                    // the Enabled setter shrinks a disabled view itself.
                    if (running)
                    {
                        // The scale is animated only once the view has a width; before layout it
                        // jumps straight to the target.
                        if (Width > 0)
                        {
                            ObjectAnimator.OfFloat(this, "barHeightScale", 1).SetDuration(AnimationDuration).Start();
                        }
                        else
                        {
                            setBarHeightScale(1);
                        }
                    }
                    else
                    {
                        if (Width > 0)
                        {
                            ObjectAnimator.OfFloat(this, "barHeightScale", 0.2f).SetDuration(AnimationDuration).Start();
                        }
                        else
                        {
                            setBarHeightScale(0.2f);
                        }
                    }

                    InvalidateBitmaps();
                }
            }
            get { return running; }
        }

        public TSGNatureAnimation NatureAnimation {
            set {
                natureAnimation = value;
            }
            get {
                return natureAnimation;
            }
        }

        /// <summary>
        /// Blurs `inputBitmap` into a new bitmap of the same size and config, which is also kept in
        /// `output`. Despite their names, `outAlloc` wraps the input and `inAlloc` receives the
        /// result, which is copied back into `output`.
        /// </summary>
        public Bitmap Blur(Bitmap inputBitmap)
        {
            output = Bitmap.CreateBitmap(inputBitmap.Width, inputBitmap.Height, inputBitmap.GetConfig());
            Allocation inAlloc = Allocation.CreateFromBitmap(rs, output);
            Allocation outAlloc = Allocation.CreateFromBitmap(rs, inputBitmap);
            blur.SetInput(outAlloc);
            blur.ForEach(inAlloc);
            inAlloc.CopyTo(output);
            return output;
        }

        /// <summary>
        /// Recycling frees the pixel memory, and the null fields make OnDraw rebuild the images.
        /// </summary>
        private void InvalidateBitmaps()
        {
            blurred?.Recycle();
            blurredHat?.Recycle();

            blurred = null;
            blurredHat = null;
        }

        /// <summary>
        /// Builds a bitmap one slot wide and two tall, draws a 2 px centre stripe starting below
        /// the top, then blurs it. The top half becomes the cap and the bottom half the body glow.
        /// For example, width 1085 and 55 lines give `lineSize` 19, and the stripe runs from x 8 to
        /// 10 and from y 16 (9 + 15/2) to 38.
        /// </summary>
        private void InitBlurImages(int lines)
        {
            int lineSize = Width / lines;
            int lineSizeHalf = lineSize / 2;
            strokePaint.Color = (Enabled ? SharedThemeManager.DarkTheme.BrandAlternate : SharedThemeManager.DarkTheme.DividerSubtle).ToDroidColor();

            var bmp = Bitmap.CreateBitmap(lineSize, 2*lineSize, Bitmap.Config.Argb8888);
            bmp = Blur(bmp);
			Canvas c = new Canvas(bmp);
			c.DrawRect(lineSizeHalf - 1, lineSizeHalf + blurRadius/2, lineSizeHalf + 1, lineSize * 2, strokePaint);
			bmp = Blur(bmp);

			blurredHat = Bitmap.CreateBitmap(bmp, 0, 0, lineSize, lineSize);
			blurred = Bitmap.CreateBitmap(bmp, 0, bmp.Height/2, lineSize, lineSize);
        }
    }
}
