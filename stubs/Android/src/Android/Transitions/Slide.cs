// Stand-in for Mono.Android (not served): Android.Transitions.Slide, a transition that slides views in or out.

namespace Android.Transitions
{
    public class Slide : Transition
    {
    }
}
