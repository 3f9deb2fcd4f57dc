/*
 * Shows a row of text labels in which the state nearest a changing value is centred and the rest
 * slide off to one side. Callers add text and value pairs, which are kept sorted by value. Setting
 * AdjustingValue finds the nearest state, selects it and animates every label; the view is the
 * listener of those label animations. New values that arrive during an animated transition are
 * only stored, and each animation end matches again so the display reaches the latest value. On
 * the first layout with states but no selection, the lowest state is chosen through the
 * non-animated path.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Android.Animation;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views.Animations;
using Android.Widget;

namespace Gandalf.Droid.Shared.ViewControls.SoundEnhancer
{    public class SEValueTextView : FrameLayout, Android.Animation.Animator.IAnimatorListener
    {
        /// <summary>
        /// The value the labels follow. SetSelectedIndex snaps it to the chosen state's value, and
        /// AdjustLabelProperties compares each other state against it to pick its slide direction.
        /// </summary>
        private float adjustingValue = 0;

        /// <summary>
        /// Set only by an animated selection and cleared in OnAnimationEnd. While it is true,
        /// MatchCurrentLabel does nothing.
        /// </summary>
        private bool animating = false;

        /// <summary>
        /// Kept in ascending value order by AddState, so selectedIndex and the nearest-state
        /// searches index into this order.
        /// </summary>
        private ObservableCollection<LabelState> states = new ObservableCollection<LabelState>();

        /// <summary>
        /// min and max start inverted, so the first AddState sets both to that state's value. Later
        /// states can only widen the range.
        /// </summary>
        private float min = float.MaxValue;

        private float max = float.MinValue;

        /// <summary>
        /// -1 means no selection; OnLayout replaces it with 0 once states exist.
        /// </summary>
        private int selectedIndex = -1;

        /// <summary>
        /// A factor of 2 makes the slowdown toward the end stronger than the default factor of 1.
        /// </summary>
        private DecelerateInterpolator interpolator = new DecelerateInterpolator(2f);

        public SEValueTextView(Context context) : base(context)
        {
            Initialize();
        }

        public SEValueTextView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize();
        }

        public SEValueTextView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            Initialize();
        }

        public SEValueTextView(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
            Initialize();
        }

        private void Initialize()
        {
            this.SetClipChildren(false);
            this.SetClipToPadding(false);
        }

        /// <summary>
        /// Keeps states sorted by ascending value; a new value equal to an existing one goes after
        /// it. min and max only ever widen, and ClearStates does not reset them.
        /// </summary>
        private void AddState(LabelState state)
        {
            var p = new LayoutParams(LayoutParams.WrapContent, LayoutParams.MatchParent);

            // The view is added before its sorted slot is found, so child order in the frame
            // follows insertion order rather than value order.
            this.AddView(state.TextView, p);

            this.min = System.Math.Min(state.Value, this.min);
            this.max = System.Math.Max(state.Value, this.max);

            // With values 0, 5 and 10, a new 5 is not less than 0 or 5 and is inserted at index 2,
            // ahead of 10.
            var i = 0;

            foreach (var s in this.states)
            {
                if (state.Value < s.Value)
                {
                    this.states.Insert(i, state);
                    return;
                }

                i++;
            }

            this.states.Add(state);
        }

        public void AddState(string text, float value)
        {
            this.AddState(new LabelState(this.Context, text, value));
        }

        /// <summary>
        /// Returns a new list of texts in ascending value order.
        /// </summary>
        public List<string> GetStateLabels()
        {
            var l = new List<string>();
            foreach (var s in this.states)
            {
                l.Add(s.Text);
            }

            return l;
        }

        public void ClearStates()
        {
            foreach (var s in this.states)
            {
                this.RemoveView(s.TextView);
            }
            this.states.Clear();
            // Resetting to -1 lets the next layout select index 0 again.
            this.selectedIndex = -1;
        }

        /// <summary>
        /// Out-of-range indexes and the already-selected index are ignored, so no animation
        /// restarts.
        /// </summary>
        public void SetSelectedIndex(int index, bool animate)
        {
            if (index != this.selectedIndex && index >= 0 && index < this.states.Count)
            {
                this.selectedIndex = index;
                // Snapping to the exact state value lets the other labels split cleanly into those
                // below and those above the selection.
                this.adjustingValue = this.states[index].Value;
                this.AdjustAnimations(animate);
            }
        }

        public int GetSelectedIndex()
        {
            return this.selectedIndex;
        }

        public float AdjustingValue
        {
            get => this.adjustingValue;
            set
            {
                // Near-identical values are skipped so slider jitter does not re-run the label
                // match.
                if (System.Math.Abs(this.adjustingValue - value) > float.Epsilon)
                {
                    this.adjustingValue = value;
                    this.MatchCurrentLabel();
                }
            }
        }

        private void MatchCurrentLabel()
        {
            // While a transition is running the change is only recorded; OnAnimationEnd matches
            // again, so the label catches up with the latest value.
            if (!this.animating)
            {
                var minDist = float.MaxValue;
                var minIndex = -1;

                var i = 0;

                // Finds the nearest state; on a tie the lower value wins because only a strictly
                // smaller distance replaces it. With no states it gives -1, which SetSelectedIndex
                // ignores.
                foreach (var s in this.states)
                {
                    var d = System.Math.Abs(s.Value - this.adjustingValue);

                    if (d < minDist)
                    {
                        minIndex = i;
                        minDist = d;
                    }

                    i++;
                }

                this.SetSelectedIndex(minIndex, true);
            }
        }

        /// <summary>
        /// Runs the same nearest-state search as MatchCurrentLabel, but without the animating check
        /// and without selecting anything. For states 0, 5 and 10 and a value of 7, the distances
        /// are 7, 2 and 3, so the result is 1.
        /// </summary>
        private int GetCurrentIndex()
        {
            var minDist = float.MaxValue;
            var minIndex = -1;

            var i = 0;

            foreach (var s in this.states)
            {
                var d = System.Math.Abs(s.Value - this.adjustingValue);

                if (d < minDist)
                {
                    minIndex = i;
                    minDist = d;
                }

                i++;
            }

            return minIndex;
        }

        protected override void OnLayout(bool changed, int left, int top, int right, int bottom)
        {
            base.OnLayout(changed, left, top, right, bottom);

            // Before any selection, show the first (lowest) state without animation once the views
            // have a size.
            if (this.selectedIndex == -1 && this.states.Count > 0)
            {
                this.selectedIndex = 0;
                this.AdjustAnimations(false);
            }
        }

        private void AdjustAnimations(bool animate)
        {
            // Both branches start the same 600 ms property animations. Only the animated branch
            // sets animating, so only then do incoming values wait for OnAnimationEnd.
            if (animate)
            {
                this.animating = true;

                this.AdjustLabelProperties();
            }
            else
            {
                this.AdjustLabelProperties();
            }
        }

        /// <summary>
        /// Returns the nearest state's value, or 0 when there are no states.
        /// </summary>
        private float GetTargetValue()
        {
            var index = this.GetCurrentIndex();
            if (index != -1)
            {
                return this.states[index].Value;
            }

            return 0;
        }

        /// <summary>
        /// The selected label centres at full size; states below the current value slide left by
        /// one label width and those above slide right, both shrinking to 40% and fading out.
        /// </summary>
        private void AdjustLabelProperties()
        {
            // The bounds check makes this a no-op after ClearStates or before any state exists.
            if (this.selectedIndex >= 0 && this.selectedIndex < this.states.Count)
            {
                var target = this.states[this.selectedIndex];
                foreach (var s in this.states)
                {
                    if (s == target)
                    {
                        // The selected label returns to full opacity, full scale and zero offset,
                        // so a label that slid away earlier comes back.
                        s.TextView.Animate().Alpha(1)
                                            .ScaleX(1)
                                            .ScaleY(1)
                                            .TranslationX(0)
                                            .SetDuration(600)
                                            .SetInterpolator(this.interpolator)
                                            .SetListener(this);
                    }
                    else
                    {
                        // A state whose value equals adjustingValue but is not the selected one
                        // matches neither branch and keeps its current properties.
                        if (s.Value < this.adjustingValue)
                        {
                            // Width is read now, so before the label has been laid out the offset
                            // is 0 and the label only fades and shrinks in place.
                            s.TextView.Animate().TranslationX(-s.TextView.Width)
                                                .Alpha(0)
                                                .ScaleX(0.4f)
                                                .ScaleY(0.4f)
                                                .SetInterpolator(this.interpolator)
                                                .SetDuration(600)
                                                .SetListener(this);
                        }
                        else if (s.Value > this.adjustingValue)
                        {
                            s.TextView.Animate().TranslationX(s.TextView.Width)
                                                .Alpha(0)
                                                .ScaleX(0.4f)
                                                .ScaleY(0.4f)
                                                .SetInterpolator(this.interpolator)
                                                .SetDuration(600)
                                                .SetListener(this);
                        }
                    }
                }
            }
        }

        public void OnAnimationCancel(Animator animation)
        {
        }

        public void OnAnimationEnd(Animator animation)
        {
            // Clears the flag and re-checks the current value, which may have moved during the 600
            // ms transition.
            this.animating = false;
            // Every label animation reports here, so one transition can cause several re-matches.
            // After the first, each one leaves the selection unchanged if the nearest index is
            // still the one selected.
            this.MatchCurrentLabel();
        }

        public void OnAnimationRepeat(Animator animation)
        {
        }

        public void OnAnimationStart(Animator animation)
        {
        }
    }
}
