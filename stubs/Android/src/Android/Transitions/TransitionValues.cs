// Stand-in for Mono.Android (not served): Android.Transitions.TransitionValues, the values of a view that a transition compares.
using System.Collections.Generic;
using Android.Views;

namespace Android.Transitions
{
    public class TransitionValues : Java.Lang.Object
    {
        public TransitionValues(View view)
        {
            View = view;
        }

        public View View { get; set; }

        public IDictionary<string, Java.Lang.Object> Values { get; } = new Dictionary<string, Java.Lang.Object>();
    }
}
