// Stand-in for Mono.Android (not served): Android.Transitions.Transition, an animation between two scenes.

namespace Android.Transitions
{
    public abstract class Transition : Java.Lang.Object
    {
    }
}
