// Stand-in for Mono.Android (not served): Android.Graphics.Drawables.AnimationDrawable, frames shown one after another.

namespace Android.Graphics.Drawables
{
    public class AnimationDrawable : DrawableContainer
    {
        public bool IsRunning { get; private set; }

        public void Start() => IsRunning = true;

        public void Stop() => IsRunning = false;
    }
}
