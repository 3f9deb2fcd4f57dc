// Stand-in for Mono.Android (not served): Android.Views.ViewStates, whether a view shows.
namespace Android.Views
{
    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8,
    }
}
