// Stand-in for Mono.Android (not served): Android.Graphics.Format, how a drawable's pixels cover what is under them.
namespace Android.Graphics
{
    public enum Format
    {
        Translucent = -3,
    }
}
