// Stand-in for Mono.Android (not served): Android.Transitions.ChangeBounds, a transition of a view's bounds.

namespace Android.Transitions
{
    public class ChangeBounds : Transition
    {
    }
}
