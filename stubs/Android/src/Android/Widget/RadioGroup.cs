// Stand-in for Mono.Android (not served): Android.Widget.RadioGroup, radio buttons of which one is checked.
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;

namespace Android.Widget
{
    /// <summary>
    /// In this stub, checking a child button directly leaves the other buttons and
    /// CheckedRadioButtonId as they are, unlike Android, where the group follows its buttons.
    /// </summary>
    public class RadioGroup : LinearLayout
    {
        public RadioGroup(Context context) : base(context)
        {
        }

        public RadioGroup(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public RadioGroup(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        protected RadioGroup(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        public int CheckedRadioButtonId { get; private set; } = NoId;

        /// <summary>
        /// Checks the radio button of that id, unchecks the others.
        /// </summary>
        public void Check(int id)
        {
            for (var i = 0; i < ChildCount; i++)
            {
                if (GetChildAt(i) is RadioButton button)
                {
                    button.Checked = button.Id == id;
                }
            }

            if (CheckedRadioButtonId != id)
            {
                CheckedRadioButtonId = id;
                CheckedChange?.Invoke(this, new CheckedChangeEventArgs(this, id));
            }
        }

        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(RadioGroup group, int checkedId)
            {
                Group = group;
                CheckedId = checkedId;
            }

            public RadioGroup Group { get; }

            public int CheckedId { get; }
        }
    }
}
