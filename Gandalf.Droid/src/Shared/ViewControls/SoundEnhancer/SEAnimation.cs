using System;
using System.IO;
using System.Linq;

using Newtonsoft.Json;

#if __ANDROID__
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Views;

using Android.Graphics.Drawables;
using Gandalf.Droid.Shared;
using Gandalf.Views.SoundEnhancer;

namespace Gandalf.Droid.Shared.ViewControls.SoundEnhancer
{
    public abstract class SEAnimation<T> : View where T : ISEModel
    {
        internal T Model { get; private set; }

        private bool animating = false;

        public bool Animating
        {
            get { return animating; }
            set
            {
                if (animating != value)
                {
                    animating = value;
                    Animate().Alpha(value ? 1 : 0).SetDuration(300).Start();
                    if (animating)
                        Invalidate();
                }
            }
        }

        public long Time { get; private set; }

        internal abstract string ModelJsonResourceName { get; }

        internal abstract void DrawAnimation(Canvas canvas);

        private static Bitmap cached;
        private static Paint maskPaint;

        public SEAnimation(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
            Initialize();
        }

        public SEAnimation(Context context) : base(context)
        {
            Initialize();
        }

        public SEAnimation(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize();
        }

        public SEAnimation(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            Initialize();
        }

        public SEAnimation(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
            Initialize();
        }

        private void Initialize()
        {
            Alpha = 0;
            LoadModel(ModelJsonResourceName);
        }

        internal void LoadModel(string resourceName)
        {
            var assembly = typeof(Resources.Strings).Assembly;
            var stream = assembly.GetManifestResourceStream(resourceName);
            if (stream != null)
            {
                var streamReader = new StreamReader(stream);
                Model = JsonConvert.DeserializeObject<T>(streamReader.ReadToEnd());
                streamReader.Close();
                stream.Close();
            }
            else
            {
                throw new Exception(string.Format("Could not load {0} from the Assembly", resourceName));
            }
        }

        protected override void OnDraw(Canvas canvas)
        {
            if (Animating || Alpha > 0)
            {
                base.OnDraw(canvas);
                Time = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
                DrawAnimation(canvas);
                DrawMaskImage(canvas);
                PostInvalidate();
            }
        }

        private void DrawMaskImage(Canvas canvas)
        {
            if (cached == null || cached.Width != Width || cached.Height != Height)
            {
                if (cached != null)
                {
                    cached.Recycle();
                    cached = null;
                }
                else
                {
                    maskPaint = new Paint();
                    maskPaint.FilterBitmap = false;
                }

                ViewGroup w = Parent as ViewGroup;
                while (w != null && w != null && w.Id != Resource.Id.Root)
                    w = w.Parent as ViewGroup;

                if (w != null)
                {
                    Drawable background = w.Background;
                    cached = Bitmap.CreateBitmap(Width, Height, Bitmap.Config.Argb8888);
                    Canvas maskCanvas = new Canvas(cached);
                    int[] startLocation = new int[2];
                    int[] wLocation = new int[2];

                    w.GetLocationInWindow(wLocation);
                    GetLocationInWindow(startLocation);
                    maskCanvas.Translate(0, -startLocation[1] + wLocation[1]);


                    background.Draw(maskCanvas);


                    maskCanvas.Translate(0, startLocation[1] - wLocation[1]);

                    Paint paint = new Paint();
                    paint.SetXfermode(new PorterDuffXfermode(PorterDuff.Mode.DstOut));
                    paint.SetShader(new RadialGradient(Width / 2, Height / 2, Math.Min(Width, Height) / 2,
                    new int[] { Color.Black, Color.Black, Color.Transparent },
                    new float[] { 0f, 0.3f, 1 }, Shader.TileMode.Clamp));
                    maskCanvas.DrawOval(0, 0, Width, Height, paint);
                }
            }

            if (cached != null)
                canvas.DrawBitmap(cached, 0, 0, maskPaint);
        }
    }
}
#endif
