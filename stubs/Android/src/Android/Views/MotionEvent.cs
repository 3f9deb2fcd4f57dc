// Stand-in for Mono.Android (not served): Android.Views.MotionEvent, one step of a touch.
namespace Android.Views
{
    public sealed class MotionEvent : Java.Lang.Object
    {
        private MotionEvent(MotionEventActions action, float x, float y, long downTime, long eventTime)
        {
            Action = action;
            RawX = X = x;
            RawY = Y = y;
            DownTime = downTime;
            EventTime = eventTime;
        }

        public MotionEventActions Action { get; set; }

        public MotionEventActions ActionMasked => Action & MotionEventActions.Mask;

        public float X { get; private set; }

        public float Y { get; private set; }

        public float RawX { get; }

        public float RawY { get; }

        public long DownTime { get; }

        public long EventTime { get; }

        public int PointerCount => 1;

        /// <summary>
        /// The host's touches have one pointer, with id 0.
        /// </summary>
        public int ActionIndex => 0;

        public int GetPointerId(int pointerIndex) => 0;

        public float GetX() => X;

        public float GetY() => Y;

        public float GetX(int pointerIndex) => X;

        public float GetY(int pointerIndex) => Y;

        /// <summary>
        /// metaState is dropped in this stub, unlike Android, which keeps it as MetaState.
        /// </summary>
        public static MotionEvent Obtain(long downTime, long eventTime, MotionEventActions action, float x, float y, int metaState) =>
            new MotionEvent(action, x, y, downTime, eventTime);

        public static MotionEvent Obtain(MotionEvent other) =>
            new MotionEvent(other.Action, other.X, other.Y, other.DownTime, other.EventTime);

        public void SetLocation(float x, float y)
        {
            X = x;
            Y = y;
        }

        public void OffsetLocation(float deltaX, float deltaY)
        {
            X += deltaX;
            Y += deltaY;
        }

        /// <summary>
        /// Empty here; Android returns the event to its pool, and the event must not be used after
        /// that.
        /// </summary>
        public void Recycle()
        {
        }
    }
}
