// Stand-in for Mono.Android (not served): Android.Graphics.PorterDuff, how colours are blended.
namespace Android.Graphics
{
    public class PorterDuff : Java.Lang.Object
    {
        /// <summary>
        /// Only six of Android's blend modes are defined here.
        /// </summary>
        public sealed class Mode : Java.Lang.Object
        {
            public static readonly Mode Clear = new Mode("CLEAR");
            public static readonly Mode Src = new Mode("SRC");
            public static readonly Mode SrcIn = new Mode("SRC_IN");
            public static readonly Mode SrcAtop = new Mode("SRC_ATOP");
            public static readonly Mode DstOut = new Mode("DST_OUT");
            public static readonly Mode Multiply = new Mode("MULTIPLY");

            private readonly string _name;

            private Mode(string name)
            {
                _name = name;
            }

            public override string ToString() => _name;
        }
    }
}
