// Stand-in for Mono.Android (not served): Android.Graphics.Drawables.StateListDrawable, a drawable per view state.
using System.Collections.Generic;

namespace Android.Graphics.Drawables
{
    public class StateListDrawable : Drawable
    {
        private readonly List<(int[] StateSet, Drawable Drawable)> _states = new List<(int[], Drawable)>();

        public override int Opacity => -3;

        public void AddState(int[] stateSet, Drawable drawable) => _states.Add((stateSet, drawable));

        public override void Draw(Canvas canvas)
        {
        }
    }
}
