// Stand-in for Mono.Android (not served): Android.Text.TextUtils, text helpers.
namespace Android.Text
{
    public static class TextUtils
    {
        public static bool IsEmpty(string str) => string.IsNullOrEmpty(str);

        /// <summary>
        /// Where text that does not fit is cut.
        /// </summary>
        public sealed class TruncateAt : Java.Lang.Object
        {
            public static readonly TruncateAt Start = new TruncateAt();
            public static readonly TruncateAt Middle = new TruncateAt();
            public static readonly TruncateAt End = new TruncateAt();
            public static readonly TruncateAt Marquee = new TruncateAt();

            private TruncateAt()
            {
            }
        }
    }
}
