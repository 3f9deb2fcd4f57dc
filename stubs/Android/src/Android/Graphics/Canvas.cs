// Stand-in for Mono.Android (not served): Android.Graphics.Canvas, what a view draws on.
using System.Collections.Generic;

namespace Android.Graphics
{
    /// <summary>
    /// Takes every drawing call and draws nothing (the host has no screen). It keeps the matrix
    /// steps only as a save stack, so that Save and Restore pair up as on Android.
    /// </summary>
    public class Canvas : Java.Lang.Object
    {
        private readonly Stack<int> _saves = new Stack<int>();

        public Canvas()
        {
        }

        public Canvas(Bitmap bitmap)
        {
            Width = bitmap.Width;
            Height = bitmap.Height;
        }

        public int Width { get; }

        public int Height { get; }

        public int SaveCount => _saves.Count + 1;

        public int Save()
        {
            _saves.Push(_saves.Count);
            return _saves.Count;
        }

        /// <summary>
        /// Throws when there is no save to restore, as on Android.
        /// </summary>
        public void Restore()
        {
            if (_saves.Count == 0)
            {
                throw new Java.Lang.IllegalStateException("Underflow in restore - more restores than saves");
            }

            _saves.Pop();
        }

        public void RestoreToCount(int saveCount)
        {
            while (_saves.Count >= saveCount && _saves.Count > 0)
            {
                _saves.Pop();
            }
        }

        /// <summary>
        /// Translate, Rotate and Scale keep no state here, unlike Android, where they change the
        /// current matrix that Save and Restore bring back.
        /// </summary>
        public void Translate(float dx, float dy)
        {
        }

        public void Rotate(float degrees)
        {
        }

        public void Rotate(float degrees, float px, float py)
        {
        }

        public void Scale(float sx, float sy)
        {
        }

        public void Scale(float sx, float sy, float px, float py)
        {
        }

        /// <summary>
        /// Every ClipRect and ClipPath gives true here, unlike Android, where the result tells
        /// whether the clip left is non-empty.
        /// </summary>
        public bool ClipRect(Rect rect) => true;

        public bool ClipRect(RectF rect) => true;

        public bool ClipRect(float left, float top, float right, float bottom) => true;

        public bool ClipPath(Path path) => true;

        public void DrawColor(Color color)
        {
        }

        public void DrawPaint(Paint paint)
        {
        }

        public void DrawLines(float[] pts, int offset, int count, Paint paint)
        {
        }

        public void DrawLines(float[] pts, Paint paint)
        {
        }

        public Bitmap Bitmap { get; private set; }

        public void SetBitmap(Bitmap bitmap) => Bitmap = bitmap;

        public void DrawRect(Rect rect, Paint paint)
        {
        }

        public void DrawRect(RectF rect, Paint paint)
        {
        }

        public void DrawRect(float left, float top, float right, float bottom, Paint paint)
        {
        }

        public void DrawRoundRect(RectF rect, float rx, float ry, Paint paint)
        {
        }

        public void DrawRoundRect(float left, float top, float right, float bottom, float rx, float ry, Paint paint)
        {
        }

        public void DrawCircle(float cx, float cy, float radius, Paint paint)
        {
        }

        public void DrawOval(RectF oval, Paint paint)
        {
        }

        public void DrawOval(float left, float top, float right, float bottom, Paint paint)
        {
        }

        public void DrawArc(RectF oval, float startAngle, float sweepAngle, bool useCenter, Paint paint)
        {
        }

        public void DrawLine(float startX, float startY, float stopX, float stopY, Paint paint)
        {
        }

        public void DrawPath(Path path, Paint paint)
        {
        }

        public void DrawText(string text, float x, float y, Paint paint)
        {
        }

        public void DrawBitmap(Bitmap bitmap, float left, float top, Paint paint)
        {
        }

        public void DrawBitmap(Bitmap bitmap, Rect src, Rect dst, Paint paint)
        {
        }

        public void DrawBitmap(Bitmap bitmap, Rect src, RectF dst, Paint paint)
        {
        }
    }
}
