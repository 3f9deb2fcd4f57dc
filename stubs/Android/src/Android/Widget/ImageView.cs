// Stand-in for Mono.Android (not served): Android.Widget.ImageView, a view that shows an image.
using System;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    /// <summary>
    /// Keeps the drawable it shows.
    /// </summary>
    public class ImageView : View
    {
        public ImageView(Context context) : base(context)
        {
        }

        public ImageView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            // A layout's android:src.
            if ((attrs as XmlAttributeSet)?.Android("src") is string src)
            {
                Drawable = Resources.GetDrawable(Resources.Table.Resolve(src), null);
            }
        }

        /// <summary>
        /// The attributes, android:src among them, are ignored by this stub, unlike Android, which
        /// reads them in every constructor that is given attributes.
        /// </summary>
        public ImageView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        public ImageView(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
        }

        protected ImageView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public Drawable Drawable { get; private set; }

        public virtual void SetImageDrawable(Drawable drawable)
        {
            Drawable = drawable;
            RequestLayout();
        }

        public virtual void SetImageResource(int resId) => SetImageDrawable(resId == 0 ? null : Context.GetDrawable(resId));

        public virtual void SetImageBitmap(Bitmap bm) => SetImageDrawable(bm == null ? null : new BitmapDrawable(Resources, bm));

        /// <summary>
        /// Padding and scale type play no part in drawing in this stub, unlike Android, where they
        /// place and scale the drawable.
        /// </summary>
        protected override void OnDraw(Canvas canvas) => Drawable?.Draw(canvas);

        /// <summary>
        /// As big as its drawable (a pixel for one of no size of its own; nothing without one),
        /// inside the padding.
        /// </summary>
        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            var width = Drawable == null ? 0 : Math.Max(1, Drawable.IntrinsicWidth);
            var height = Drawable == null ? 0 : Math.Max(1, Drawable.IntrinsicHeight);
            SetMeasuredDimension(
                ResolveSize(Math.Max(width + PaddingLeft + PaddingRight, MinimumWidth), widthMeasureSpec),
                ResolveSize(Math.Max(height + PaddingTop + PaddingBottom, MinimumHeight), heightMeasureSpec));
        }

        public ScaleType GetScaleType() => _scaleType;

        private ScaleType _scaleType = ScaleType.FitCenter;

        public void SetScaleType(ScaleType scaleType) => _scaleType = scaleType;

        /// <summary>
        /// Tints the image with the colour.
        /// </summary>
        public void SetColorFilter(Color color, PorterDuff.Mode mode) => SetColorFilter(new PorterDuffColorFilter(color, mode));

        public void SetColorFilter(Color color) => SetColorFilter(color, PorterDuff.Mode.SrcAtop);

        public void SetColorFilter(ColorFilter cf)
        {
            ColorFilter = cf;
            Drawable?.SetColorFilter(cf);
        }

        public ColorFilter ColorFilter { get; private set; }

        public sealed class ScaleType : Java.Lang.Object
        {
            public static readonly ScaleType Center = new ScaleType();
            public static readonly ScaleType CenterCrop = new ScaleType();
            public static readonly ScaleType CenterInside = new ScaleType();
            public static readonly ScaleType FitCenter = new ScaleType();
            public static readonly ScaleType FitXy = new ScaleType();
            public static readonly ScaleType Matrix = new ScaleType();

            private ScaleType()
            {
            }
        }
    }
}
