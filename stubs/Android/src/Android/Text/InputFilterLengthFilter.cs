// Stand-in for Mono.Android (not served): Android.Text.InputFilterLengthFilter, keeps a field's text to a length.
namespace Android.Text
{
    public class InputFilterLengthFilter : Java.Lang.Object, IInputFilter
    {
        public InputFilterLengthFilter(int max)
        {
            Max = max;
        }

        public int Max { get; }

        public string Filter(string text) => text.Length > Max ? text.Substring(0, Max) : text;
    }
}
