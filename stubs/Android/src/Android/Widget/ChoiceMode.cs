// Stand-in for Mono.Android (not served): Android.Widget.ChoiceMode, how many items of a list can be chosen.
namespace Android.Widget
{
    public enum ChoiceMode
    {
        None = 0,
        Single = 1,
        Multiple = 2,
    }
}
