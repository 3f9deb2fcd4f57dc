/*
 * Shows a title label above a value label, both taken from the control_display layout. The value
 * label hides itself when its text is empty. No bindings are set here, so callers fill the labels
 * through Title and Text.
 */
using Android.Content;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;
using Gandalf.Droid.Shared.ViewControls.Base;
using MvvmCross.Core.ViewModels;

namespace Gandalf.Droid.Shared.ViewControls
{
    [Register("gandalf/droid/shared/viewcontrols/DisplayControl")]
    public class DisplayControl : ControlBase<DisplayControl, MvxViewModel>, IDisplayControl
    {
        private LabelControl headerDisplayField;
        private LabelControl headerValueField;

        public DisplayControl(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            // Both labels are looked up by id, and FindViewById returns null if an id is not in
            // the view tree.
            headerDisplayField = CreateHeaderDisplayField();
            headerValueField = CreateHeaderValueField();
        }

        protected override void OnInitializeControl()
        {
            // Runs on every text change, so the value label's visibility always matches its
            // current text.
            Text.TextChanged += (sender, e) =>
            {
                UpdateLayoutVisibility();
            };
        }

        public LabelControl Title
        {
            get => headerDisplayField;
            // Assigning Title does not replace the label. It sets the existing label's DataContext
            // to the assigned value.
            set => headerDisplayField.DataContext = value;
        }

        public LabelControl Text
        {
            get => headerValueField;
            set => headerValueField = value;
        }
        
        protected override void OnPrepareControl(MvvmCross.Binding.BindingContext.MvxFluentBindingDescriptionSet<DisplayControl, MvxViewModel> set)
        {
        }

        protected override int ResourceLayoutId => Resource.Layout.control_display;

        private LabelControl CreateHeaderDisplayField()
        {
            return FindViewById<LabelControl>(Resource.Id.header_title);
        }

        private LabelControl CreateHeaderValueField()
        {
            return FindViewById<LabelControl>(Resource.Id.header_text);
        }

        private void UpdateLayoutVisibility()
        {
            // For null or empty text, Gone also removes the label's space from the layout, not
            // just its content.
            if (string.IsNullOrEmpty(headerValueField.Text))
            {
                headerValueField.Visibility = ViewStates.Gone;
                return;
            }
            headerValueField.Visibility = ViewStates.Visible;
        }
    }
}
