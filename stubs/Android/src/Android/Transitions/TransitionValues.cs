// Stand-in for Mono.Android (not served): Android.Transitions.TransitionValues, the values of a view that a transition compares.

namespace Android.Transitions
{
    public class TransitionValues : Java.Lang.Object
    {
    }
}
