// Stand-in for Mono.Android (not served): Android.Widget.TextView, a view that shows text.
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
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

        /// <summary>
        /// The drawable of the text cursor: Android keeps it in this private field, which callers
        /// set through JNI; the host draws no cursor.
        /// </summary>
#pragma warning disable CS0169
        private int mCursorDrawableRes;
#pragma warning restore CS0169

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
            foreach (var filter in _filters)
            {
                now = filter.Filter(now);
            }

            TextFormatted = null;
            BeforeTextChanged?.Invoke(this, new TextChangedEventArgs(old, 0, old.Length, now.Length));
            _text = now;
            OnTextChanged(now, 0, old.Length, now.Length);
            TextChanged?.Invoke(this, new TextChangedEventArgs(now, 0, old.Length, now.Length));
            AfterTextChanged?.Invoke(this, new AfterTextChangedEventArgs(now));
            RequestLayout();
        }

        public void SetText(int resId) => SetText(Context.GetString(resId));

        /// <summary>
        /// Styled text: the view keeps it and shows its characters.
        /// </summary>
        public void SetText(Java.Lang.ICharSequence text, BufferType type)
        {
            SetText(text?.ToString());
            TextFormatted = text;
        }

        public Java.Lang.ICharSequence TextFormatted { get; private set; }

        public int Length() => Text.Length;

        public virtual string Hint { get; set; }

        /// <summary>
        /// Read in pixels, set in scaled pixels (sp), as on Android.
        /// </summary>
        public float TextSize
        {
            get => Paint.TextSize;
            set => SetTextSize(ComplexUnitType.Sp, value);
        }

        public void SetTextSize(ComplexUnitType unit, float size) => Paint.TextSize = TypedValue.ApplyDimension(unit, size, Resources.DisplayMetrics);

        public int CurrentTextColor { get; private set; } = Color.Black;

        public void SetTextColor(Color color)
        {
            CurrentTextColor = color;
            TextColors = ColorStateList.ValueOf(color);
        }

        public void SetTextColor(ColorStateList colors)
        {
            TextColors = colors;
            // The current color is the list's default whatever the view's state, where Android
            // picks the list's color for the view's drawable state.
            CurrentTextColor = colors.DefaultColor;
        }

        public ColorStateList TextColors { get; private set; } = ColorStateList.ValueOf(Color.Black);

        public int CurrentHintTextColor { get; private set; } = Color.Gray;

        public void SetHintTextColor(Color color) => CurrentHintTextColor = color;

        public TextUtils.TruncateAt Ellipsize { get; set; }

        public int MaxLines { get; private set; } = int.MaxValue;

        public void SetMaxLines(int maxLines) => MaxLines = maxLines;

        public int MinLines { get; private set; }

        public void SetMinLines(int minLines) => MinLines = minLines;

        public int CompoundDrawablePadding { get; set; }

        /// <summary>
        /// The drawables at the start, top, end and bottom of the text.
        /// </summary>
        public Drawable[] CompoundDrawablesRelative { get; private set; } = new Drawable[4];

        public void SetCompoundDrawablesRelativeWithIntrinsicBounds(Drawable start, Drawable top, Drawable end, Drawable bottom)
        {
            foreach (var drawable in new[] { start, top, end, bottom })
            {
                drawable?.SetBounds(0, 0, drawable.IntrinsicWidth, drawable.IntrinsicHeight);
            }

            CompoundDrawablesRelative = new[] { start, top, end, bottom };
        }

        public bool IsSingleLine { get; private set; }

        /// <summary>
        /// Only the maximum lines change here; Android also sets the minimum lines to one and turns
        /// horizontal scrolling on or off, so HorizontallyScrolling and MinLines keep their values
        /// here.
        /// </summary>
        public void SetSingleLine(bool singleLine)
        {
            IsSingleLine = singleLine;
            MaxLines = singleLine ? 1 : int.MaxValue;
        }

        public bool IsAllCaps { get; private set; }

        /// <summary>
        /// Only the flag is kept, and measuring uses the text as set, where Android shows and
        /// measures the text in capitals.
        /// </summary>
        public void SetAllCaps(bool allCaps) => IsAllCaps = allCaps;

        public float LineSpacingExtra { get; private set; }

        public float LineSpacingMultiplier { get; private set; } = 1f;

        public void SetLineSpacing(float add, float mult)
        {
            LineSpacingExtra = add;
            LineSpacingMultiplier = mult;
        }

        public bool IncludeFontPadding { get; private set; } = true;

        public void SetIncludeFontPadding(bool includepad) => IncludeFontPadding = includepad;

        public bool HorizontallyScrolling { get; private set; }

        public void SetHorizontallyScrolling(bool whether) => HorizontallyScrolling = whether;

        public void SetMinHeight(int minPixels) => SetMinimumHeight(minPixels);

        public InputTypes InputType { get; set; }

        public Text.Method.IMovementMethod MovementMethod { get; set; }

        public Scroller Scroller { get; private set; }

        public void SetScroller(Scroller s) => Scroller = s;

        private IInputFilter[] _filters = new IInputFilter[0];

        /// <summary>
        /// Text set later is cut by the filters; the host takes length filters.
        /// </summary>
        public void SetFilters(IInputFilter[] filters) => _filters = filters ?? new IInputFilter[0];

        public IInputFilter[] GetFilters() => _filters;

        public Paint Paint { get; } = new TextPaint { TextSize = 14f * Application.Context.Resources.DisplayMetrics.ScaledDensity, Typeface = Typeface.Default };

        public enum BufferType
        {
            Normal = 0,
            Spannable = 1,
            Editable = 2,
        }

        public Typeface Typeface
        {
            get => Paint.Typeface;
            set => Paint.SetTypeface(value);
        }

        public void SetTypeface(Typeface tf, TypefaceStyle style) => Typeface = Typeface.Create(tf, style);

        public GravityFlags Gravity { get; set; } = GravityFlags.Top | GravityFlags.Start;

        protected virtual void OnTextChanged(string text, int start, int lengthBefore, int lengthAfter)
        {
        }

        /// <summary>
        /// As big as its text (the hint when there is none) in the paint's font: as wide as its
        /// longest line, its lines wrapped to the width it may take, each as high as the font
        /// (between the minimum and maximum lines), inside the padding.
        /// </summary>
        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            var lines = (string.IsNullOrEmpty(Text) ? Hint ?? string.Empty : Text).Split('\n').Select(line => Paint.MeasureText(line)).ToList();
            var textWidth = (int)Math.Ceiling(lines.Max());
            var width = ResolveSize(Math.Max(textWidth + PaddingLeft + PaddingRight, MinimumWidth), widthMeasureSpec);
            var room = Math.Max(1, width - PaddingLeft - PaddingRight);
            // A line's count is its width over the room, rounded up, so a 250 px line in 100 px of
            // room counts as 3; Android breaks at word boundaries, which can take more lines.
            var count = lines.Sum(line => Math.Max(1, (int)Math.Ceiling(line / room)));

            var metrics = Paint.GetFontMetrics();
            var lineHeight = (int)Math.Ceiling(metrics.Bottom - metrics.Top);
            // Line spacing and font padding do not change the height here, unlike Android; for
            // example, 5 wrapped lines with MaxLines 3 and a 20 px line height give 60 px plus the
            // padding.
            var height = Math.Min(Math.Max(count, MinLines), MaxLines) * lineHeight + PaddingTop + PaddingBottom;
            SetMeasuredDimension(width, ResolveSize(Math.Max(height, MinimumHeight), heightMeasureSpec));
        }
    }
}
