// Stand-in for Mono.Android (not served): Android.Text.SpannableStringBuilder, text with spans of styling.
using System.Collections.Generic;

namespace Android.Text
{
    /// <summary>
    /// Keeps its text and the spans set on it.
    /// </summary>
    public class SpannableStringBuilder : Java.Lang.Object, Java.Lang.ICharSequence, ISpanned
    {
        private readonly string _text;
        private readonly List<(Java.Lang.Object What, int Start, int End, SpanTypes Flags)> _spans = new List<(Java.Lang.Object, int, int, SpanTypes)>();

        public SpannableStringBuilder(string text)
        {
            _text = text ?? string.Empty;
        }

        public int Length() => _text.Length;

        public void SetSpan(Java.Lang.Object what, int start, int end, SpanTypes flags) => _spans.Add((what, start, end, flags));

        public override string ToString() => _text;
    }
}
