// Stand-in for Mono.Android (not served): Android.Widget.ProgressBar, how far something has got.
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Graphics.Drawables;

namespace Android.Widget
{
    public class ProgressBar : Views.View
    {
        public ProgressBar(Context context) : base(context)
        {
        }

        public ProgressBar(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public ProgressBar(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        public ProgressBar(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
        }

        protected ProgressBar(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        private int _progress;

        /// <summary>
        /// Lowering it leaves a larger progress as it is in this stub, unlike Android, which clamps
        /// the progress to the new maximum.
        /// </summary>
        public int Max { get; set; } = 100;

        public virtual int Progress
        {
            get => _progress;
            set
            {
                var progress = Math.Clamp(value, 0, Max);
                if (progress == _progress)
                {
                    return;
                }

                _progress = progress;
                OnProgressChanged(progress);
            }
        }

        public bool Indeterminate { get; set; }

        public Drawable ProgressDrawable { get; set; }

        internal virtual void OnProgressChanged(int progress)
        {
        }
    }
}
