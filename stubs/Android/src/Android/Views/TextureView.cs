// Stand-in for Mono.Android (not served): Android.Views.TextureView, a view that shows a stream of images.
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Graphics;

namespace Android.Views
{
    public class TextureView : Android.Views.View
    {
        public TextureView(Context context) : base(context)
        {
        }

        public TextureView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public TextureView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        protected TextureView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        private SurfaceTexture _surfaceTexture;

        public interface ISurfaceTextureListener
        {
            void OnSurfaceTextureAvailable(SurfaceTexture surface, int width, int height);

            bool OnSurfaceTextureDestroyed(SurfaceTexture surface);

            void OnSurfaceTextureSizeChanged(SurfaceTexture surface, int width, int height);

            /// <summary>
            /// Never called in this stub; Android calls it each time the texture receives a new
            /// frame.
            /// </summary>
            void OnSurfaceTextureUpdated(SurfaceTexture surface);
        }

        public ISurfaceTextureListener SurfaceTextureListener { get; set; }

        public SurfaceTexture SurfaceTexture => _surfaceTexture;

        /// <summary>
        /// The texture is made when the attached view first has a size, and its listener told.
        /// </summary>
        protected override void OnSizeChanged(int w, int h, int oldw, int oldh)
        {
            base.OnSizeChanged(w, h, oldw, oldh);
            if (_surfaceTexture != null)
            {
                SurfaceTextureListener?.OnSurfaceTextureSizeChanged(_surfaceTexture, w, h);
            }
            else if (IsAttachedToWindow && w > 0 && h > 0)
            {
                // Here the texture comes from a size change; Android makes it when the view is
                // first drawn in a hardware-accelerated window.
                _surfaceTexture = new SurfaceTexture(0);
                SurfaceTextureListener?.OnSurfaceTextureAvailable(_surfaceTexture, w, h);
            }
        }

        protected override void OnDetachedFromWindow()
        {
            var texture = _surfaceTexture;
            _surfaceTexture = null;
            if (texture != null && (SurfaceTextureListener?.OnSurfaceTextureDestroyed(texture) ?? true))
            {
                texture.Release();
            }

            base.OnDetachedFromWindow();
        }
    }
}
