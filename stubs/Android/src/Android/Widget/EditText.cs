// Stand-in for Mono.Android (not served): Android.Widget.EditText, a text the user types.
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;

namespace Android.Widget
{
    public class EditText : TextView
    {
        public EditText(Context context) : base(context)
        {
            Focusable = true;
        }

        public EditText(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Focusable = true;
        }

        public EditText(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            Focusable = true;
        }

        protected EditText(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
            Focusable = true;
        }

        public int SelectionStart { get; private set; }

        public int SelectionEnd { get; private set; }

        /// <summary>
        /// Puts the cursor at the index; an index outside the text throws, as on Android.
        /// </summary>
        public void SetSelection(int index)
        {
            if (index < 0 || index > Length())
            {
                throw new Java.Lang.IndexOutOfBoundsException("setSelection " + index + " out of bounds");
            }

            SelectionStart = SelectionEnd = index;
        }
    }
}
