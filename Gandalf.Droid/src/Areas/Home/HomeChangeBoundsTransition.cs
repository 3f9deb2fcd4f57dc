/*
 * Adjusts the bounds a ChangeBounds transition captured before the base class builds its animator,
 * so some home-screen views animate only part of their change or none of it. CreateAnimator passes
 * both value sets to CleanupInChangedValues, which branches on the start view. For a CardView
 * whose left edge moved, the start rect takes the end's horizontal edges. For the two home card
 * ids, both value maps are emptied. For the recent-program view, the start width is set to the end
 * width. Each edit changes the captured start Rect in place and writes it back under the same key.
 */
using System;
using System.Linq;
using Android.Graphics;
using Android.Transitions;
using Android.Animation;
using Android.Views;
using Android.Util;
using Android.Runtime;
using Android.Support.V7.Widget;
#nullable enable

namespace Gandalf.Droid.Areas.Home
{
    public class HomeChangeBoundsTransition : ChangeBounds
    {
        /// <summary>
        /// Key under which the base ChangeBounds stores a view's bounds Rect; the branches below
        /// touch only this entry.
        /// </summary>
        private const string ChangeBoundsBounds = "android:changeBounds:bounds";

        public HomeChangeBoundsTransition() : base()
        {
        }

        /// <summary>
        /// Constructor the Xamarin runtime uses to wrap an existing Java instance; Preserve keeps
        /// the linker from stripping it while the class itself is kept.
        /// </summary>
        [Preserve(Conditional = true)]
        public HomeChangeBoundsTransition(IntPtr pointer, JniHandleOwnership transfer) : base(pointer, transfer)
        {
        }

        public override Animator? CreateAnimator(ViewGroup? sceneRoot, TransitionValues? startValues, TransitionValues? endValues)
        {
            // Must run before the base call, because the base builds its animator from whatever
            // the value maps hold at that moment.
            CleanupInChangedValues(startValues, endValues);

            return base.CreateAnimator(sceneRoot, startValues, endValues);

        }

        private void CleanupInChangedValues(TransitionValues? startValues, TransitionValues? endValues)
        {
            // With either side missing there is nothing to compare, so the values pass to the base
            // unchanged.
            if (startValues == null || endValues == null)
            {
                return;
            }
            if (startValues.View == null || endValues.View == null)
            {
                return;
            }

            if (startValues.View is CardView)
            {
                var keyList = startValues.Values.Keys.Cast<string>().ToList(); // ToList call is used as parameter is returning copy
                foreach (var key in keyList)
                {
                    if (key == ChangeBoundsBounds)
                    {
                        var startRect = startValues.Values[key] as Rect;
                        var endRect = endValues.Values[key] as Rect;
                        // Example: start (0,100,300,200) and end (50,300,350,400) give a start of
                        // (50,100,350,200), so only the vertical move is left to animate.
                        if (startRect != null && endRect != null && DidCardsPositionChange(startRect, endRect))
                        {
                            startRect.Left = endRect.Left;
                            startRect.Right = endRect.Right;

                            startValues.Values[key] = startRect;
                        }
                    }
                }
            }
            else if (startValues.View.Id == Resource.Id.homeFistCard || startValues.View.Id == Resource.Id.homeFeedCard)
            {
                // Both maps are emptied, so the base finds no captured bounds for these two views.
                startValues.Values.Clear();
                endValues.Values.Clear();
            }
            else if (startValues.View.Id == Resource.Id.homeRecentProgram)
            {
                if (endValues.Values.Keys != null && startValues.Values.Keys != null)
                {
                    var endKeyList = endValues.Values.Keys.Cast<string>().ToList(); // ToList call is used as parameter is returning copy
                    foreach (var key in endKeyList)
                    {
                        if (key == ChangeBoundsBounds)
                        {
                            var startRect = startValues.Values[key] as Rect;
                            var endRect = endValues.Values[key] as Rect;
                            // Example: start left 20, right 120 (width 100) and end width 160 give
                            // a start right of 180. Left, top and height stay as captured.
                            if (startRect != null && endRect != null && startRect.Width() != endRect.Width())
                            {
                                startRect.Right = endRect.Width() + startRect.Left;

                                startValues.Values[key] = startRect;
                            }
                        }
                    }
                }
            }
        }

        private bool DidCardsPositionChange(Rect startRect, Rect endRect)
        {
            // Only the left edge is compared; a change of right edge alone does not count as a
            // move.
            return endRect.Left != startRect.Left;
        }
    }
}
