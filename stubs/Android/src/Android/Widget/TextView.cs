// Stand-in for Mono.Android (not served): Android.Widget.TextView, a view that shows text.
using System;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    /// <summary>
    /// Keeps its text and how it is shown; changing the text raises the text-change events.
    /// </summary>
    public class TextView : View
    {
        private string _text = string.Empty;

        public TextView(Context context) : base(context)
        {
        }

        public TextView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public TextView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        public TextView(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
        }

        protected TextView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public event EventHandler<TextChangedEventArgs> BeforeTextChanged;

        public event EventHandler<TextChangedEventArgs> TextChanged;

        public event EventHandler<AfterTextChangedEventArgs> AfterTextChanged;

        public virtual string Text
        {
            get => _text;
            set => SetText(value);
        }

        public virtual void SetText(string text)
        {
            var old = _text;
            var now = text ?? string.Empty;
            BeforeTextChanged?.Invoke(this, new TextChangedEventArgs(old, 0, old.Length, now.Length));
            _text = now;
            OnTextChanged(now, 0, old.Length, now.Length);
            TextChanged?.Invoke(this, new TextChangedEventArgs(now, 0, old.Length, now.Length));
            AfterTextChanged?.Invoke(this, new AfterTextChangedEventArgs(now));
            RequestLayout();
        }

        public void SetText(int resId) => SetText(Context.GetString(resId));

        public virtual string Hint { get; set; }

        public float TextSize { get; set; } = 14f * Application.Context.Resources.DisplayMetrics.ScaledDensity;

        public void SetTextSize(ComplexUnitType unit, float size) => TextSize = TypedValue.ApplyDimension(unit, size, Resources.DisplayMetrics);

        public int CurrentTextColor { get; private set; } = Color.Black;

        public void SetTextColor(Color color) => CurrentTextColor = color;

        public Typeface Typeface { get; set; } = Typeface.Default;

        public void SetTypeface(Typeface tf, TypefaceStyle style) => Typeface = Typeface.Create(tf, style);

        public GravityFlags Gravity { get; set; } = GravityFlags.Top | GravityFlags.Start;

        protected virtual void OnTextChanged(string text, int start, int lengthBefore, int lengthAfter)
        {
        }
    }
}
