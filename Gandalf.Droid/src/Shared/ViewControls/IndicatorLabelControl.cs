/*
 * Wraps a layout holding an image, a title label and a separator view as one Android control.
 * OnInitializeControl looks up the three child views by resource id. ShowSeparator stores its flag
 * and then applies it straight to the separator view. OnPrepareControl adds no bindings of its
 * own.
 */
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Gandalf.Droid.Shared.ViewControls.Base;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Core.ViewModels;

namespace Gandalf.Droid.Shared.ViewControls
{
    [Register("gandalf/droid/shared/viewcontrols/IndicatorLabelControl")]
    public class IndicatorLabelControl : ControlBase<IndicatorLabelControl, MvxViewModel>
    {
        /// <summary>
        /// These fields stay null until OnInitializeControl runs; ShowSeparator
        /// depends on them.
        /// </summary>
        private ImageControl indicatorStateField;
        private LabelControl indicatorTitleField;
        private View indicatorSeparatorField;
        /// <summary>
        /// Backing flag for ShowSeparator, false by default; UpdateSeperatorVisibility reads it
        /// through the property getter.
        /// </summary>
        private bool _showSeparator;

        public IndicatorLabelControl(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public ImageControl Image
        {
            get { return indicatorStateField; }
            // Replaces the image field with the given control.
            set { indicatorStateField = value; }
        }

        public LabelControl Title
        {
            get { return indicatorTitleField; }
            // Only swaps the field reference; the label already in the inflated layout is left as
            // it is.
            set { indicatorTitleField = value; }
        }

        /// <summary>
        /// Setting this before OnInitializeControl throws, since the separator view is not yet
        /// found.
        /// </summary>
        public bool ShowSeparator
        {
            get { return _showSeparator; }
            set
            {
                // The value is stored before the update because UpdateSeperatorVisibility reads
                // ShowSeparator; in the other order the view would get the previous value.
                _showSeparator = value;
                UpdateSeperatorVisibility();
            }
        }

        protected override void OnInitializeControl()
        {
            // These lookups need the layout to hold these ids; a missing id leaves its field null.
            indicatorStateField = CreateIndicatorStateFieldField();
            indicatorTitleField = CreateIndicatorTitleField();
            indicatorSeparatorField = CreateIndicatorSeparatorField();
        }

        protected override void OnPrepareControl(MvxFluentBindingDescriptionSet<IndicatorLabelControl, MvxViewModel> set)
        {

        }

        protected override int ResourceLayoutId => Resource.Layout.IndicatorLabelControl;

        private ImageControl CreateIndicatorStateFieldField()
        {
            return FindViewById<ImageControl>(Resource.Id.imageControl);
        }

        private LabelControl CreateIndicatorTitleField()
        {
            return FindViewById<LabelControl>(Resource.Id.labelControl);
        }

        private View CreateIndicatorSeparatorField()
        {
            // The separator is whatever view carries the controlCell id, so the visibility toggle
            // acts on that view.
            return FindViewById<View>(Resource.Id.controlCell);
        }

        /// <summary>
        /// Invisible, not Gone, so the row keeps its height whether or not the divider shows.
        /// </summary>
        private void UpdateSeperatorVisibility()
        {
            if (ShowSeparator)
            {
                indicatorSeparatorField.Visibility = ViewStates.Visible;
                return;
            }
            indicatorSeparatorField.Visibility = ViewStates.Invisible;
        }
    }
}
