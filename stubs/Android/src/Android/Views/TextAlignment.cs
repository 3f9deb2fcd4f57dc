// Stand-in for Mono.Android (not served): Android.Views.TextAlignment, how a view's text lines up.
namespace Android.Views
{
    public enum TextAlignment
    {
        Inherit = 0,
        Gravity = 1,
        TextStart = 2,
        TextEnd = 3,
        Center = 4,
        ViewStart = 5,
        ViewEnd = 6,
    }
}
