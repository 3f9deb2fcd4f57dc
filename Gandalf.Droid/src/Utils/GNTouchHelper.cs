/*
 * Decides whether a touch sequence is a click. IsClick must see the Down event first, where it
 * stores the time and raw screen position. On Up it returns true only when the finger moved no
 * more than the system touch slop on each axis and, if the tap timeout is on, was held no longer
 * than the tap timeout. Every other event returns false.
 */
using System;
using Android.Content;
using Android.Views;

namespace Gandalf.Droid.Utils
{
    public class GNTouchHelper
    {
        private DateTime pressStartTime;
        private DateTime pressEndTime;
        private float _initialTouchDownPositionY;
        private float _initialTouchDownPositionX;
        private Context _context;
        private bool _useTapTimeOut;

        public GNTouchHelper(Context context, bool useTapTimeOut)
        {
            _context = context;
            _useTapTimeOut = useTapTimeOut;
        }

        public bool IsClick(View.TouchEventArgs eventArgs)
        {
            var e = eventArgs.Event;
            switch (e.ActionMasked)
            {
                case MotionEventActions.Down:
                {
                    pressStartTime = DateTime.UtcNow;
                    _initialTouchDownPositionX = e.RawX;
                    _initialTouchDownPositionY = e.RawY;
                }
                    break;

                case MotionEventActions.Up:
                {
                    pressEndTime = DateTime.UtcNow;
                    // Example with a slop of 24 px: Down at (100, 100) and Up at (110, 120) stays
                    // within the slop and counts; Up at (130, 100) does not.
                    if (Math.Abs(_initialTouchDownPositionX -e.RawX) <= ViewConfiguration.Get(_context).ScaledTouchSlop &&
                        Math.Abs(_initialTouchDownPositionY - e.RawY) <= ViewConfiguration.Get(_context).ScaledTouchSlop)
                    {
                        if (_useTapTimeOut)
                        {
                            if ((pressEndTime - pressStartTime).TotalMilliseconds > ViewConfiguration.TapTimeout)
                            {
                                return false;
                            }
                        }

                        return true;
                    }
                }
                    break;
            }

            return false;
        }
    }
}
