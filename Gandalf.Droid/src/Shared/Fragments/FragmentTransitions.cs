/*
 * Sets fragment transitions: SetupFirst gives only an exit that slides left while fading, and
 * Setup also adds an enter that fades in while sliding from the right.
 */
using Android.Support.V4.App;
using Android.Transitions;
using Android.Views;
using Gandalf.Droid.Shared.Transitions;

namespace Gandalf.Droid.Shared.Fragments
{
    public static class FragmentTransitions
    {
        public static void SetupFirst(Fragment fragment)
        {
            fragment.ExitTransition = new SlideFadeOut(GravityFlags.Left);
        }

        public static void Setup(Fragment fragment)
        {
            fragment.EnterTransition = new TransitionSet().AddTransition(new Fade()).AddTransition(new Slide(GravityFlags.Right));
            fragment.ExitTransition = new SlideFadeOut(GravityFlags.Left);
        }
    }
}
