// Stand-in for Mono.Android (not served): Android.Widget.RatingBar, a rating in stars.
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;

namespace Android.Widget
{
    public class RatingBar : SeekBar
    {
        public RatingBar(Context context) : base(context)
        {
        }

        public RatingBar(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public RatingBar(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        protected RatingBar(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        private float _rating;

        public event EventHandler<RatingBarChangeEventArgs> RatingBarChange;

        /// <summary>
        /// The rating is kept exactly as given and apart from Progress; Android stores it as
        /// progress, so it is rounded to the step size and held between zero and the number of
        /// stars.
        /// </summary>
        public float Rating
        {
            get => _rating;
            set
            {
                if (_rating.Equals(value))
                {
                    return;
                }

                _rating = value;
                RatingBarChange?.Invoke(this, new RatingBarChangeEventArgs(this, value, false));
            }
        }

        public class RatingBarChangeEventArgs : EventArgs
        {
            public RatingBarChangeEventArgs(RatingBar ratingBar, float rating, bool fromUser)
            {
                RatingBar = ratingBar;
                Rating = rating;
                FromUser = fromUser;
            }

            public RatingBar RatingBar { get; }

            public float Rating { get; }

            public bool FromUser { get; }
        }
    }
}
